// Stand-in for the OMSC cloud web API of one company, as lanlaLia's OmscCtrl and OMSGateway's
// OmscCtrl call it:
//   POST /Anonymous/OAMLogin {OAMCode}          checks the code at the OAM server (exchange-token,
//                                               then GET user) and answers an OMSC token
//   GET  /Account/GetCustomizedCommand          the account's custom command lists (OC hub, gateway)
//   POST /Account/EditCustomizedCommand {Type, Data}  replaces one list ("ochub" or "gateway")
//   POST /OAM/PostAll_OAMByQuery {searchText, addFrom, isASC, pageIndex, itemCount}  paged device list
//   GET  /Company/GetCompanyOverviewData        user and device counts
// Every call but the login needs "X-CSRF-TOKEN: <OMSC token>", else 401. State lives in memory:
// the devices given on the command line, the accounts signed in, their command lists.
// Start: mono OmscApi.exe --port 5200 --oam http://127.0.0.1:5100/ [--device <sn>:<name>[:<addFrom>]]...
// It listens on http://127.0.0.1:<port>/ and prints "Ready".
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace OmscApi
{
    class Account
    {
        public string OmsId, Role;
        /// <summary>Custom command lists by type ("ochub", "gateway"): { customCommandList, updatedTime }.</summary>
        public readonly Dictionary<string, JObject> Commands = new Dictionary<string, JObject>();
    }

    class Program
    {
        private static string _oamBaseUrl;
        private static readonly List<JObject> Devices = new List<JObject>();
        private static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
        private static readonly Dictionary<string, Account> Tokens = new Dictionary<string, Account>();

        static void Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--oam")
                    _oamBaseUrl = args[i + 1].TrimEnd('/');
                else if (args[i] == "--device")
                {
                    string[] parts = args[i + 1].Split(':');
                    Devices.Add(new JObject
                    {
                        ["name"] = parts.Length > 1 ? parts[1] : parts[0],
                        ["id"] = "device-" + (Devices.Count + 1),
                        ["sn"] = parts[0],
                        ["type"] = "Projector",
                        ["description"] = "",
                        ["createdTime"] = DateTime.UtcNow,
                        ["modifiedTime"] = DateTime.UtcNow,
                        ["addFrom"] = parts.Length > 2 ? parts[2] : "OMSC",
                    });
                }
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("OMSC API on http://127.0.0.1:" + port + "/ with " + Devices.Count + " device(s), OAM at " + _oamBaseUrl);
            Console.WriteLine("Ready");
            while (true)
            {
                var context = listener.GetContext();
                int status;
                JObject body;
                lock (Accounts)
                {
                    try
                    {
                        status = Handle(context.Request, out body);
                    }
                    catch (Exception ex)
                    {
                        status = 400;
                        body = Failure(400, ex.Message);
                    }
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + status);
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static int Handle(HttpListenerRequest request, out JObject body)
        {
            string route = request.HttpMethod + " " + request.Url.AbsolutePath.TrimEnd('/');
            string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();

            if (route == "POST /Anonymous/OAMLogin")
            {
                var user = GetOamUser((string)JObject.Parse(text)["OAMCode"]);
                if (user == null)
                {
                    body = Failure(401, "OAM code rejected");
                    return 401;
                }
                string omsId = (string)user["accountId"], role = (string)user["omsRole"] ?? "";
                if (!Accounts.TryGetValue(omsId, out var account))
                    Accounts[omsId] = account = new Account { OmsId = omsId };
                account.Role = role;
                string token = Guid.NewGuid().ToString("N");
                Tokens[token] = account;
                body = Success("data", new JObject
                {
                    ["token"] = token,
                    ["isCompletedAccountInfo"] = true,
                    ["omsId"] = omsId,
                    ["omsRoleId"] = RoleId(role),
                    ["oamRoleId"] = (string)user["oamRole"],
                });
                return 200;
            }

            if (!Tokens.TryGetValue(request.Headers["X-CSRF-TOKEN"] ?? "", out var caller))
            {
                body = Failure(401, "Invalid X-CSRF-TOKEN");
                return 401;
            }
            switch (route)
            {
                case "GET /Account/GetCustomizedCommand":
                    body = Success("successData", new JObject { ["ochubData"] = CommandList(caller, "ochub"), ["gatewayData"] = CommandList(caller, "gateway") });
                    return 200;
                case "POST /Account/EditCustomizedCommand":
                    var edit = JObject.Parse(text);
                    string type = ((string)edit["Type"] ?? "").ToLowerInvariant();
                    if (type != "ochub" && type != "gateway")
                    {
                        body = Failure(400, "Type must be ochub or gateway");
                        return 400;
                    }
                    var commands = new JArray((edit["Data"] as JArray ?? new JArray()).Select(c => new JObject { ["name"] = c["name"], ["command"] = c["command"] }));
                    DateTime now = DateTime.UtcNow;
                    caller.Commands[type] = new JObject { ["customCommandList"] = commands, ["updatedTime"] = now };
                    // "u" form: DateTime.Parse reads it in any culture, and Json.NET leaves it a string.
                    body = Success("successData", now.ToString("u"));
                    return 200;
                case "POST /OAM/PostAll_OAMByQuery":
                    var query = JObject.Parse(text);
                    string search = (string)query["searchText"] ?? "", addFrom = (string)query["addFrom"] ?? "";
                    int pageIndex = (int?)query["pageIndex"] ?? 0, itemCount = Math.Max(1, (int?)query["itemCount"] ?? 100);
                    var found = Devices
                        .Where(d => search == "" || ((string)d["name"]).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0 || ((string)d["sn"]).IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                        .Where(d => addFrom == "" || string.Equals((string)d["addFrom"], addFrom, StringComparison.OrdinalIgnoreCase))
                        .OrderBy(d => (string)d["name"], StringComparer.OrdinalIgnoreCase).ToList();
                    if ((bool?)query["isASC"] == false)
                        found.Reverse();
                    body = new JObject
                    {
                        ["totalCount"] = found.Count,
                        ["maxPageIndex"] = Math.Max(0, (found.Count + itemCount - 1) / itemCount - 1),
                        ["data"] = new JArray(found.Skip(pageIndex * itemCount).Take(itemCount)),
                    };
                    return 200;
                case "GET /Company/GetCompanyOverviewData":
                    body = Success("successData", new JObject { ["users"] = Accounts.Count, ["devices"] = Devices.Count });
                    return 200;
            }
            body = Failure(404, "Not found");
            return 404;
        }

        /// <summary>
        /// Signs in at the OAM server with the code, as the cloud does, and returns its user data;
        /// null when the OAM server refuses the code.
        /// </summary>
        private static JObject GetOamUser(string code)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    var tokenInfo = JObject.Parse(client.UploadString(_oamBaseUrl + "/auth/exchange-token", new JObject { ["code"] = code }.ToString()));
                    client.Headers.Remove(HttpRequestHeader.ContentType);
                    client.Headers[HttpRequestHeader.Authorization] = "Bearer " + (string)tokenInfo["data"]["token"];
                    return (JObject)JObject.Parse(client.DownloadString(_oamBaseUrl + "/user"))["data"];
                }
            }
            catch (WebException ex)
            {
                Console.WriteLine("OAM refused the code: " + ex.Message);
                return null;
            }
        }

        private static JObject CommandList(Account account, string type)
        {
            return account.Commands.TryGetValue(type, out var list) ? list : new JObject { ["customCommandList"] = new JArray(), ["updatedTime"] = DateTime.MinValue };
        }

        /// <summary>OMSC role ids of the OAM role names (2 admin, 3 power user, 4 user).</summary>
        private static string RoleId(string role)
        {
            switch (role.ToLowerInvariant())
            {
                case "admin":
                case "owner": return "2";
                case "poweruser":
                case "power_user": return "3";
                case "user": return "4";
                default: return "";
            }
        }

        private static JObject Success(string name, JToken data)
        {
            return new JObject { ["isSuccess"] = true, ["errorCode"] = 0, ["errorInfo"] = "", [name] = data };
        }

        private static JObject Failure(int code, string message)
        {
            return new JObject { ["isSuccess"] = false, ["errorCode"] = code, ["errorInfo"] = message };
        }
    }
}
