// Stand-in for the projector's JSON-RPC port (1688 on a real device), as lanlaLia's JsonRpcCtrl
// speaks it. On connect the device sends a greeting {"id":<session>,"result":{"Value":<random>,
// "NoPassword":"0|1"},"func":[...],"func_2406":[...]}; the client answers with "Authentication"
// carrying MD5(<random> + password) in upper-case hex, then sends one request a line ending in
// "\r". Every reply is {"jsonrpc","id","result":{...}} with string values only (the client reads
// result as a string dictionary), or "error" for an unknown method.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Sockets;

namespace Projector
{
    static class JsonRpc
    {
        /// <summary>A 1x1 PNG, the camera picture.</summary>
        private const string Picture = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        public static void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new System.IO.BufferedStream(stream);
            var d = Program.Device;
            string session = Program.RandomHex(8), value = Program.RandomHex(8);
            var greeting = new JObject
            {
                ["jsonrpc"] = "2.0",
                ["id"] = session,
                ["result"] = new JObject { ["Value"] = value, ["NoPassword"] = d.Password == "" ? "1" : "0" },
                ["func"] = new JArray("OSDCloneExport", "OSDCloneImport"),
                ["func_2406"] = new JArray(d.Model),
            };
            Program.Write(stream, greeting.ToString(Formatting.None) + "\r");
            bool authenticated = false;
            string line;
            while ((line = Program.ReadLine(reader, '\r')) != null)
            {
                if (line.Trim() == "")
                    continue;
                var request = JObject.Parse(line);
                string method = (string)request["method"];
                var parameters = request["params"] as JObject ?? new JObject();
                var reply = new JObject { ["jsonrpc"] = "2.0", ["id"] = request["id"] };
                JObject result;
                if (method == "Authentication")
                {
                    authenticated = string.Equals((string)parameters["Value"], Program.Md5(value + d.Password), StringComparison.OrdinalIgnoreCase);
                    result = new JObject { ["Status"] = authenticated ? "Success" : "Fail" };
                }
                else
                {
                    result = authenticated ? Call(method, request, parameters) : null;
                }
                if (result != null)
                {
                    result["method"] = method;
                    reply["result"] = result;
                }
                else
                {
                    reply["error"] = authenticated
                        ? new JObject { ["code"] = "-32601", ["message"] = "Method not found" }
                        : new JObject { ["code"] = "-32000", ["message"] = "Not authenticated" };
                }
                string text = reply.ToString(Formatting.None);
                Program.Log("JSON-RPC", line.Length > 300 ? line.Substring(0, 300) + "..." : line, text.Length > 300 ? text.Substring(0, 300) + "..." : text);
                Program.Write(stream, text + "\r");
                if (method == "Authentication" && !authenticated)
                    return;
            }
        }

        private static JObject Call(string method, JObject request, JObject parameters)
        {
            var d = Program.Device;
            if (method == "RawCommand")
                return Result(Rs232.Answer((string)request["RS232"]?["cmd"] ?? ""));
            lock (d.Lock)
            {
                switch (method)
                {
                    // Control hub: the projector itself is the device on the hub's RS232 port.
                    case "IsConnected": return Result("1");
                    case "BaudRate": return Result(d.BaudRate.ToString());
                    case "PortStatus": return Result(d.PortMode);
                    case "PortAuto":
                        d.PortMode = (string)request["PortAuto"]?["Mode"] ?? d.PortMode;
                        return Result("P");
                    case "PortManual":
                        d.BaudRate = (int?)request["PortManual"]?["BauRate"] ?? d.BaudRate;
                        return Result("P");
                    case "GetPortraitMode":
                        return new JObject { ["OrientationString"] = d.Orientation, ["ResolutionString"] = d.Orientation == "Vertical" ? "1080x1920" : "1920x1080" };
                    case "SetPortraitMode":
                        string orientation = (string)parameters["Orientation"];
                        if (orientation != "Horizontal" && orientation != "Vertical") return Result("F");
                        d.Orientation = orientation;
                        return Result("P");
                    case "TransferOSD":
                        if ((string)parameters["Direction"] == "FromDevice")
                            return new JObject { ["result"] = d.OsdData, ["model"] = d.Model, ["version"] = d.Version };
                        string osd = (string)parameters["result"];
                        if ((string)parameters["model"] != d.Model || string.IsNullOrEmpty(osd)) return new JObject { ["Status"] = "Fail" };
                        d.OsdData = osd;
                        return new JObject { ["Status"] = "Success" };
                    // Smart calibration: ACU and camera auto-tune succeed at once (status 1).
                    case "setACUTarget":
                        d.AcuX = (int?)parameters["targetX"] ?? 0;
                        d.AcuY = (int?)parameters["targetY"] ?? 0;
                        return Result("P");
                    case "getACUTarget": return new JObject { ["targetX"] = d.AcuX.ToString(), ["targetY"] = d.AcuY.ToString() };
                    case "doACUFunction":
                    case "doCameraAutoTuneShutterGain": return new JObject { ["Status"] = "1" };
                    case "showACUTestPattern":
                    case "applyACUResult":
                    case "resetCUFunction":
                    case "setProjectorCtrl": return Result("P");
                    case "setCameraFeature":
                        if ((string)parameters["Cmd"] != "Resolution") return Result("F");
                        d.CameraResolution = (string)parameters["Value"];
                        return Result("P");
                    case "getCameraFeature":
                        return Result((string)parameters["Cmd"] == "Resolution" ? d.CameraResolution : Picture);
                    case "getPicture": return Result(Picture);
                    // Advanced broadcast: the last one sent is what the device shows.
                    case "BroadcastText":
                    case "BroadcastImage":
                    case "BroadcastTextImage":
                    case "BroadcastFile":
                        d.Broadcast = request.ToString(Formatting.None);
                        return Result("P");
                    default: return null;
                }
            }
        }

        private static JObject Result(string value)
        {
            return new JObject { ["result"] = value };
        }
    }
}
