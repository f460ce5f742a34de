// Stand-in for the projector's CGI web interface, as lanlaLia's CgiCtrl calls it: form-encoded
// POSTs to /rpc_call ("get_text" and "get_switch" read a value, "function" presses a key,
// "upload_complete" takes an uploaded file as the logo) and a multipart POST to /file_upload
// (a "save-as-filename" part and a "File" part). Values come back url-encoded: "val=<value>",
// with "&avl=<choices>" for a switch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Projector
{
    static class Cgi
    {
        public static void Start(string ip, int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + ip + ":" + port + "/");
            listener.Start();
            Console.WriteLine("CGI listening on http://" + ip + ":" + port + "/");
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status = 200;
            string reply;
            try
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                if (request.HttpMethod != "POST")
                    reply = null;
                else if (request.Url.AbsolutePath == "/rpc_call")
                    reply = Call(ParseForm(Encoding.UTF8.GetString(body.ToArray())));
                else if (request.Url.AbsolutePath == "/file_upload")
                    reply = Upload(request.ContentType ?? "", body.ToArray());
                else
                    reply = null;
                if (reply == null)
                {
                    status = 404;
                    reply = "Not found";
                }
            }
            catch (Exception ex)
            {
                status = 400;
                reply = ex.Message;
            }
            Program.Log("CGI", request.HttpMethod + " " + request.Url.AbsolutePath, status + " " + reply);
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// Null (404) for a command or name this device does not have.
        /// </summary>
        private static string Call(Dictionary<string, string> form)
        {
            form.TryGetValue("cmd", out var cmd);
            form.TryGetValue("device_cmd_name", out var name);
            form.TryGetValue("switch_id", out var switchId);
            form.TryGetValue("value", out var value);
            var d = Program.Device;
            lock (d.Lock)
            {
                if (cmd == "get_text")
                {
                    var fan = Regex.Match(name ?? "", @"^info__fan_(\d+)_speed_get_function$");
                    switch (name)
                    {
                        case "info__software_version_get_function": return "val=" + d.Version;
                        case "info__ambient_temperature_get_function": return "val=25";
                        case "info__fpga_temperature_get_function": return "val=" + (d.PowerOn ? 45 : 30);
                        case "info__mac_address_get_function": return "val=" + d.Mac;
                        case "unit_rename_get_function": return "val=" + d.Model;
                        default: return fan.Success ? "val=" + (d.PowerOn ? 1800 : 0) : null;
                    }
                }
                if (cmd == "get_switch")
                {
                    switch (name)
                    {
                        case "remote_blank_key_get_function": return "val=" + (d.AudioMute && d.VideoMute ? 1 : 0) + "&avl=2";
                        case "remote_logo_key_get_function": return "val=" + (d.LogoOn ? 1 : 0) + "&avl=3";
                        case "preset_key_get_function": return "val=" + d.Preset + "&avl=10";
                        default: return null;
                    }
                }
                if (cmd == "function")
                {
                    var preset = Regex.Match(switchId ?? "", @"^preset_(\d+)_recall_function$");
                    if (switchId == "func_blank0")
                        d.AudioMute = d.VideoMute = !(d.AudioMute && d.VideoMute);
                    else if (switchId == "func_logo")
                        d.LogoOn = !d.LogoOn;
                    else if (preset.Success && int.Parse(preset.Groups[1].Value) <= 10)
                        d.Preset = int.Parse(preset.Groups[1].Value);
                    else
                        return null;
                    return "OK";
                }
                if (cmd == "upload_complete" && value != null && d.Uploads.ContainsKey(value))
                {
                    d.Settings["logo"] = value;
                    return "OK";
                }
                return null;
            }
        }

        /// <summary>
        /// Keeps the "File" part under the name the "save-as-filename" part gives.
        /// </summary>
        private static string Upload(string contentType, byte[] body)
        {
            string boundary = Regex.Match(contentType, "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            var latin1 = Encoding.GetEncoding(28591);
            string text = latin1.GetString(body), saveAs = null;
            byte[] file = null;
            foreach (string part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                    continue;
                string headers = part.Substring(0, split), content = part.Substring(split + 4);
                if (content.EndsWith("\r\n"))
                    content = content.Substring(0, content.Length - 2);
                string name = Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value;
                if (name == "save-as-filename") saveAs = content.Trim();
                if (name == "File") file = latin1.GetBytes(content);
            }
            if (boundary == "" || saveAs == null || file == null)
                throw new InvalidDataException("Expected a save-as-filename part and a File part");
            lock (Program.Device.Lock)
                Program.Device.Uploads[saveAs] = file;
            return "OK";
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
