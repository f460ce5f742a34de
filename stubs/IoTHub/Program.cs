// Stand-in for the Azure device provisioning service (DPS) and the IoT hub it assigns, as the
// stubs/AzureDevicesClient library (DeviceClient, ProvisioningDeviceClient) calls them, over HTTP
// on loopback. One enrollment group: a device's key is Base64(HMAC-SHA256(group key, registration
// id)), as for a DPS symmetric-key group, and every call is signed with it (SharedAccessSignature
// sr=<resource>&sig=Base64(HMAC-SHA256(device key, resource + "\n" + se))&se=<expiry>).
//   PUT    /<scope>/registrations/<regId>/register       DPS: assigns this hub, device id = regId
//   POST   /devices/<id>/open                             device connects
//   GET    /devices/<id>/messages/deviceBound?timeout=ms  next cloud-to-device message (204: none)
//   DELETE /devices/<id>/messages/deviceBound/<lock>      completes it
//   POST   /devices/<id>/messages/events                  device-to-cloud message, kept
// For a test or a person (no signature):
//   POST   /service/devices/<id>/messages                 queues a cloud-to-device message (body = JSON)
//   GET    /service/devices/<id>/events                   every device-to-cloud message kept, oldest first
// Start: mono IoTHub.exe --port 5300 --scope <idScope> --key <Base64 group key>
// It listens on http://127.0.0.1:<port>/ and prints "Ready".
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace IoTHub
{
    class CloudMessage
    {
        public string MessageId, LockToken, Body;
        public DateTime EnqueuedTimeUtc, LockedUntil;
    }

    class Program
    {
        private static string _scope, _groupKey, _hub;
        private static readonly Dictionary<string, List<CloudMessage>> ToDevice = new Dictionary<string, List<CloudMessage>>();
        private static readonly Dictionary<string, List<CloudMessage>> FromDevice = new Dictionary<string, List<CloudMessage>>();
        private static readonly HashSet<string> Registered = new HashSet<string>();
        private static readonly Dictionary<string, DateTime> Opened = new Dictionary<string, DateTime>();

        static void Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--scope") _scope = args[i + 1];
                else if (args[i] == "--key") _groupKey = args[i + 1];
            }
            _hub = "127.0.0.1:" + port;
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + _hub + "/");
            listener.Start();
            Console.WriteLine("DPS (scope " + _scope + ") and IoT hub on http://" + _hub + "/");
            Console.WriteLine("Ready");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string body = "";
            try
            {
                string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                response.StatusCode = Handle(request, response, text, out body);
            }
            catch (Exception ex)
            {
                response.StatusCode = 400;
                body = new JObject { ["error"] = ex.Message }.ToString();
            }
            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + response.StatusCode);
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static int Handle(HttpListenerRequest request, HttpListenerResponse response, string text, out string body)
        {
            body = "";
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string method = request.HttpMethod;

            if (method == "PUT" && path.Length == 4 && path[1] == "registrations" && path[3] == "register")
            {
                if (path[0] != _scope) return 404;
                if (!IsSigned(request, path[0] + "/registrations/" + path[2], path[2])) return 401;
                lock (Registered) Registered.Add(path[2]);
                body = new JObject { ["registrationId"] = path[2], ["assignedHub"] = _hub, ["deviceId"] = path[2], ["status"] = "assigned" }.ToString();
                return 200;
            }
            if (path.Length >= 3 && path[0] == "service" && path[1] == "devices")
            {
                if (method == "POST" && path.Length == 4 && path[3] == "messages")
                {
                    var message = new CloudMessage { MessageId = request.Headers["message-id"] ?? Guid.NewGuid().ToString(), Body = text, EnqueuedTimeUtc = DateTime.UtcNow };
                    lock (ToDevice) Queue(ToDevice, path[2]).Add(message);
                    body = new JObject { ["messageId"] = message.MessageId }.ToString();
                    return 200;
                }
                if (method == "GET" && path.Length == 4 && path[3] == "events")
                {
                    lock (FromDevice)
                        body = new JArray(Queue(FromDevice, path[2]).Select(m => new JObject { ["messageId"] = m.MessageId, ["enqueuedTimeUtc"] = m.EnqueuedTimeUtc, ["body"] = m.Body })).ToString();
                    return 200;
                }
                return 404;
            }
            if (path.Length < 3 || path[0] != "devices") return 404;
            string deviceId = path[1];
            lock (Registered)
                if (!Registered.Contains(deviceId)) return 404;
            if (!IsSigned(request, _hub + "/devices/" + deviceId, deviceId)) return 401;
            string route = method + " " + string.Join("/", path.Skip(2));

            if (route == "POST open")
            {
                // A new connection ends the polls of the old one and gets back what it left uncompleted.
                lock (ToDevice)
                {
                    Opened[deviceId] = DateTime.UtcNow;
                    Queue(ToDevice, deviceId).ForEach(m => m.LockedUntil = DateTime.MinValue);
                }
                return 200;
            }
            if (route == "POST messages/events")
            {
                lock (FromDevice) Queue(FromDevice, deviceId).Add(new CloudMessage { MessageId = request.Headers["message-id"], Body = text, EnqueuedTimeUtc = DateTime.UtcNow });
                return 204;
            }
            if (route == "GET messages/deviceBound")
            {
                // Long poll: waits up to the given time for a message that is not locked.
                int timeout = int.TryParse(request.QueryString["timeout"], out var t) ? t : 0;
                var since = DateTime.UtcNow;
                var until = since.AddMilliseconds(timeout);
                while (true)
                {
                    lock (ToDevice)
                    {
                        if (Opened.TryGetValue(deviceId, out var opened) && opened > since) return 204;
                        var message = Queue(ToDevice, deviceId).FirstOrDefault(m => m.LockedUntil < DateTime.UtcNow);
                        if (message != null)
                        {
                            // Not completed within a minute, it is delivered again.
                            message.LockToken = Guid.NewGuid().ToString("N");
                            message.LockedUntil = DateTime.UtcNow.AddMinutes(1);
                            response.Headers["message-id"] = message.MessageId;
                            response.Headers["lock-token"] = message.LockToken;
                            response.Headers["enqueued-time"] = message.EnqueuedTimeUtc.ToString("o");
                            body = message.Body;
                            return 200;
                        }
                    }
                    if (DateTime.UtcNow >= until) return 204;
                    Thread.Sleep(100);
                }
            }
            if (method == "DELETE" && path.Length == 5 && path[2] == "messages" && path[3] == "deviceBound")
            {
                lock (ToDevice)
                    return Queue(ToDevice, deviceId).RemoveAll(m => m.LockToken == path[4]) > 0 ? 204 : 404;
            }
            return 404;
        }

        private static List<CloudMessage> Queue(Dictionary<string, List<CloudMessage>> queues, string deviceId)
        {
            if (!queues.TryGetValue(deviceId, out var list)) queues[deviceId] = list = new List<CloudMessage>();
            return list;
        }

        /// <summary>
        /// True when the Authorization header is a signature of this resource, made with the key
        /// the group derives for the device and not expired.
        /// </summary>
        private static bool IsSigned(HttpListenerRequest request, string resource, string registrationId)
        {
            string auth = request.Headers["Authorization"] ?? "";
            const string prefix = "SharedAccessSignature ";
            if (!auth.StartsWith(prefix)) return false;
            var fields = auth.Substring(prefix.Length).Split('&').Select(f => f.Split(new[] { '=' }, 2)).Where(f => f.Length == 2)
                .ToDictionary(f => f[0], f => Uri.UnescapeDataString(f[1]));
            if (!fields.TryGetValue("sr", out var sr) || !fields.TryGetValue("sig", out var sig) || !fields.TryGetValue("se", out var se)) return false;
            if (sr != resource || !long.TryParse(se, out var expiry) || expiry < DateTimeOffset.UtcNow.ToUnixTimeSeconds()) return false;
            string deviceKey = Sign(_groupKey, registrationId);
            return Sign(deviceKey, sr + "\n" + se) == sig;
        }

        private static string Sign(string base64Key, string data)
        {
            using (var hmac = new HMACSHA256(Convert.FromBase64String(base64Key)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
        }
    }
}
