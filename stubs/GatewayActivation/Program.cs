// Stand-in for the gateway activation service, as OMSGateway's AzureClientHelper.Activate calls it:
//   GET  /PairCode     issues a one-time pairing code, in plain and as the pair code a person types
//                      into OMSGateway's pair dialog (hex AES of the code for this 5-minute window)
//   POST /GatewayActivate {PairingCode, GatewayName, GatewayGuid, AccountId}
//        200 {guid, derivedDeviceId, scopeId, AccountName, ConnectionString, secretKey, StatusCode "200", Content "OK"}:
//            the DPS credentials of that gateway (registration id = gateway guid, key derived from
//            the enrollment group key as the stubs/IoTHub stand-in derives it)
//        400 for a pairing code it did not issue or already used, 401 for a gateway already
//        paired, 503 for a request without an account (account error)
// Start: mono GatewayActivation.exe --port 5400 --scope <idScope> --key <Base64 group key>
// It listens on http://127.0.0.1:<port>/ and prints "Ready".
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace GatewayActivation
{
    class Program
    {
        private static string _scope, _groupKey;
        private static readonly HashSet<string> IssuedCodes = new HashSet<string>();
        private static readonly HashSet<string> PairedGateways = new HashSet<string>();

        static void Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--scope") _scope = args[i + 1];
                else if (args[i] == "--key") _groupKey = args[i + 1];
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Gateway activation on http://127.0.0.1:" + port + "/ for scope " + _scope);
            Console.WriteLine("Ready");
            while (true)
            {
                var context = listener.GetContext();
                int status;
                JObject body;
                try
                {
                    status = Handle(context.Request, out body);
                }
                catch (Exception ex)
                {
                    status = 400;
                    body = new JObject { ["StatusCode"] = "400", ["Content"] = ex.Message };
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery + " -> " + status);
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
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
            if (route == "GET /PairCode")
            {
                string code = Guid.NewGuid().ToString("N").Substring(0, 8);
                IssuedCodes.Add(code);
                body = new JObject { ["pairingCode"] = code, ["pairCode"] = EncryptForThisWindow(code) };
                return 200;
            }
            if (route != "POST /GatewayActivate")
            {
                body = Reply(404, "Not found");
                return 404;
            }
            var pair = JObject.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
            string gatewayGuid = (string)pair["GatewayGuid"], accountId = (string)pair["AccountId"];
            if (string.IsNullOrEmpty(accountId))
            {
                body = Reply(503, "Account error");
                return 503;
            }
            if (PairedGateways.Contains(gatewayGuid ?? ""))
            {
                body = Reply(401, "Gateway already paired");
                return 401;
            }
            if (string.IsNullOrEmpty(gatewayGuid) || !IssuedCodes.Remove((string)pair["PairingCode"] ?? ""))
            {
                body = Reply(400, "Invalid pairing code");
                return 400;
            }
            PairedGateways.Add(gatewayGuid);
            body = Reply(200, "OK");
            body["guid"] = gatewayGuid;
            body["derivedDeviceId"] = DeviceKey(gatewayGuid);
            body["scopeId"] = _scope;
            body["AccountName"] = "Account " + accountId;
            body["ConnectionString"] = "";
            body["secretKey"] = "";
            return 200;
        }

        private static JObject Reply(int status, string content)
        {
            return new JObject { ["StatusCode"] = status.ToString(), ["Content"] = content };
        }

        /// <summary>
        /// The key of a device in a symmetric-key enrollment group: Base64(HMAC-SHA256(group key, registration id)).
        /// </summary>
        private static string DeviceKey(string registrationId)
        {
            using (var hmac = new HMACSHA256(Convert.FromBase64String(_groupKey)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(registrationId)));
        }

        /// <summary>
        /// The pair code for the current 5-minute window: uppercase hex of AES-CBC, key SHA-256 and IV MD5
        /// of the first 16 characters of (Unix seconds / 300) + "OMSGatewayOMSGateway".
        /// </summary>
        private static string EncryptForThisWindow(string code)
        {
            string passphrase = ((DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 300) + "OMSGatewayOMSGateway").Substring(0, 16);
            using (var sha256 = SHA256.Create())
            using (var md5 = MD5.Create())
            using (var aes = Aes.Create())
            {
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(passphrase));
                byte[] plain = Encoding.UTF8.GetBytes(code);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return BitConverter.ToString(cipher).Replace("-", string.Empty);
            }
        }
    }
}
