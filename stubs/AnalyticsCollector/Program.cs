// Stand-in for the analytics services that GAUploader posts to: the GA Measurement Protocol
// collect endpoint (POST .../mp/collect, one JSON body of events) and Application Insights'
// ingestion endpoint (POST <IngestionEndpoint>v2/track, gzip-compressed JSON lines), at either
// site. Listens on 127.0.0.1:<port> (any path, so each site can be given its own path prefix)
// and prints every event it receives with its name, params and the URL it came to.
// Start: mono AnalyticsCollector.exe <port>
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace AnalyticsCollector
{
    class Program
    {
        static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");

            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Bad request to " + context.Request.Url + ": " + ex.Message);
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            Stream body = request.InputStream;
            if (string.Equals(request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                body = new GZipStream(body, CompressionMode.Decompress);
            string text = new StreamReader(body, Encoding.UTF8).ReadToEnd();

            if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/mp/collect"))
            {
                // Measurement Protocol: { app_instance_id | client_id, events: [ { name, params } ] }
                var collect = JObject.Parse(text);
                string id = (string)(collect["app_instance_id"] ?? collect["client_id"]);
                foreach (var ev in collect["events"])
                    Console.WriteLine("GA " + request.Url + " app_instance_id=" + id + " event=" + ev["name"] + " params=" + ev["params"]?.ToString(Formatting.None));
                context.Response.StatusCode = 204;
            }
            else if (request.HttpMethod == "POST" && request.Url.AbsolutePath.EndsWith("/track"))
            {
                // Application Insights: one telemetry envelope per line.
                int count = 0;
                foreach (var line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var envelope = JObject.Parse(line);
                    var data = envelope["data"]?["baseData"];
                    Console.WriteLine("AppInsights " + request.Url + " iKey=" + envelope["iKey"] + " event=" + data?["name"] + " params=" + data?["properties"]?.ToString(Formatting.None));
                    count++;
                }
                WriteJson(context.Response, "{\"itemsReceived\":" + count + ",\"itemsAccepted\":" + count + ",\"errors\":[]}");
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        }

        private static void WriteJson(HttpListenerResponse response, string json)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
