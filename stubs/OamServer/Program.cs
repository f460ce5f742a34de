// Stand-in for the OAM account server, as lanlaLia's OAMCtrl and sign-in page use it:
//   GET/POST /auth/signIn            sign-in page; a good e-mail and password redirect to
//                                    http://localhost/oam/login?status=success&code=<code>
//   POST /auth/exchange-token {code}  one-time code -> bearer token
//   POST /auth/exchange-code {token}  token -> new one-time code (OMSC signs in with it)
//   POST /auth/logout                 ends the token
//   GET /user, GET /web/user, GET /user/announcement
//   GET|POST /notification/notificationFlag-oms-trial-extension
//   GET /user/license/oms-infoV2      ALWAYS refuses (HTTP 403): no licence is ever granted
//   PATCH /user/change-password {oldPassword,newPassword}
// Calls after sign-in need "Authorization: Bearer <token>", else 401.
// Start: mono OamServer.exe --port 5100 --user alice@example.com:secret[:admin] [--user ...]
// It listens on http://127.0.0.1:<port>/ and prints "Ready".
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace OamServer
{
    class Account
    {
        public string Email, Password, Role, AccountId;
        public DateTime Created = DateTime.UtcNow;
        public bool? AgreedTrialExtension;
    }

    class Program
    {
        private const string Version = "stand-in-v1";
        private static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Account> Tokens = new Dictionary<string, Account>();
        private static readonly Dictionary<string, Account> Codes = new Dictionary<string, Account>();

        static void Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--user")
                {
                    string[] parts = args[i + 1].Split(':');
                    Accounts[parts[0]] = new Account
                    {
                        Email = parts[0],
                        Password = parts[1],
                        Role = parts.Length > 2 ? parts[2] : "admin",
                        AccountId = "acct-" + (Accounts.Count + 1),
                    };
                }
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("OAM server on http://127.0.0.1:" + port + "/ with " + Accounts.Count + " account(s)");
            Console.WriteLine("Ready");
            while (true)
            {
                var context = listener.GetContext();
                int status;
                string body;
                lock (Accounts)
                {
                    try
                    {
                        status = Handle(context, out body);
                    }
                    catch (Exception ex)
                    {
                        status = 400;
                        body = Error(ex.Message);
                    }
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + status);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = body.StartsWith("<") ? "text/html" : "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static int Handle(HttpListenerContext context, out string body)
        {
            var request = context.Request;
            string method = request.HttpMethod, path = request.Url.AbsolutePath.TrimEnd('/');
            string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();

            if (path.Equals("/auth/signIn", StringComparison.OrdinalIgnoreCase))
            {
                if (method == "POST")
                {
                    var form = ParseForm(text);
                    if (Accounts.TryGetValue(form.TryGetValue("email", out var email) ? email : "", out var account)
                        && form.TryGetValue("password", out var password) && password == account.Password)
                    {
                        context.Response.RedirectLocation = "http://localhost/oam/login?status=success&code=" + NewCode(account);
                        body = "";
                        return 302;
                    }
                    body = SignInPage("Wrong e-mail or password.");
                    return 401;
                }
                body = SignInPage("");
                return 200;
            }
            if (method == "POST" && path == "/auth/exchange-token")
            {
                string code = (string)JObject.Parse(text)["code"] ?? "";
                if (!Codes.TryGetValue(code, out var account))
                {
                    body = Error("Unknown or used code");
                    return 400;
                }
                Codes.Remove(code);
                string token = Guid.NewGuid().ToString("N");
                Tokens[token] = account;
                body = Data(new JObject { ["token"] = token });
                return 200;
            }
            if (method == "POST" && path == "/auth/exchange-code")
            {
                if (!Tokens.TryGetValue((string)JObject.Parse(text)["token"] ?? "", out var owner))
                {
                    body = Error("Unknown token");
                    return 401;
                }
                body = Data(new JObject { ["code"] = NewCode(owner) });
                return 200;
            }

            // Everything below needs a signed-in user.
            string auth = request.Headers["Authorization"] ?? "";
            string bearer = auth.StartsWith("Bearer ") ? auth.Substring(7) : "";
            if (!Tokens.TryGetValue(bearer, out var user))
            {
                body = Error("Unauthorized");
                return 401;
            }
            switch (method + " " + path)
            {
                case "POST /auth/logout":
                    Tokens.Remove(bearer);
                    body = Data(new JObject { ["isSuccess"] = true });
                    return 200;
                case "GET /user":
                    body = Data(new JObject
                    {
                        ["id"] = user.AccountId.Replace("acct", "user"),
                        ["accountId"] = user.AccountId,
                        ["organization"] = new JObject { ["id"] = "org-" + user.AccountId, ["name"] = user.Email.Split('@').Last() },
                        ["name"] = user.Email.Split('@')[0],
                        ["email"] = user.Email,
                        ["language"] = "en-US",
                        ["timezone"] = "UTC",
                        ["platform"] = "OMS",
                        ["oamRole"] = user.Role,
                        ["omsRole"] = user.Role,
                        ["ossRole"] = user.Role,
                        ["createdDatetime"] = user.Created,
                        ["updatedDatetime"] = user.Created,
                        ["type"] = 0,
                        ["status"] = 1,
                    });
                    return 200;
                case "GET /web/user":
                    body = Data(new JObject { ["formatDate"] = "yyyy/MM/dd" });
                    return 200;
                case "GET /user/announcement":
                    // No announcement is running.
                    body = Data(new JObject { ["oms"] = false, ["am"] = false, ["oam"] = false, ["cc"] = false, ["cb"] = false });
                    return 200;
                case "GET /notification/notificationFlag-oms-trial-extension":
                    // No trial can be extended, since this server grants no licence.
                    body = Data(new JObject { ["showOmsTrialExtensionDialog"] = false, ["descText"] = "", ["disagreeOptionText"] = "", ["agreeOptionText"] = "" });
                    return 200;
                case "POST /notification/notificationFlag-oms-trial-extension":
                    user.AgreedTrialExtension = (bool?)JObject.Parse(text)["isAgree"];
                    body = Data(new JObject { ["isSuccess"] = user.AgreedTrialExtension != null });
                    return 200;
                case "GET /user/license/oms-infoV2":
                    // A licence server stand-in grants nothing: the call is refused.
                    body = Error("No licence for this account");
                    return 403;
                case "PATCH /user/change-password":
                    var change = JObject.Parse(text);
                    if ((string)change["oldPassword"] != user.Password || string.IsNullOrEmpty((string)change["newPassword"]))
                    {
                        body = Error("Old password is wrong or new password is empty");
                        return 400;
                    }
                    user.Password = (string)change["newPassword"];
                    body = Data(new JObject { ["isSuccess"] = true });
                    return 200;
            }
            body = Error("Not found");
            return 404;
        }

        private static string NewCode(Account account)
        {
            string code = Guid.NewGuid().ToString("N");
            Codes[code] = account;
            return code;
        }

        private static string Data(JObject data)
        {
            return new JObject { ["data"] = data, ["version"] = Version }.ToString(Formatting.None);
        }

        private static string Error(string message)
        {
            return new JObject { ["message"] = message, ["version"] = Version }.ToString(Formatting.None);
        }

        private static string SignInPage(string message)
        {
            return "<html><body><h1>Sign in</h1><p>" + WebUtility.HtmlEncode(message) + "</p>"
                 + "<form method=\"post\"><input name=\"email\" placeholder=\"E-mail\"><input name=\"password\" type=\"password\" placeholder=\"Password\">"
                 + "<button type=\"submit\">Sign in</button></form></body></html>";
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                    form[Uri.UnescapeDataString(pair.Substring(0, eq).Replace('+', ' '))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return form;
        }
    }
}
