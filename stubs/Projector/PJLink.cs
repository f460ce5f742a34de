// Stand-in for the projector's PJLink port (class 1 and 2), as lanlaLia's PJLinkCtrl speaks it:
// the greeting "PJLINK 0" (no password) or "PJLINK 1 <random>", then one command a line,
// "%<class><BODY> <param>\r", each prefixed by MD5(<random> + password) while a password is set.
// Replies are "%<class><BODY>=<value>\r" ("OK" for a set, ERR1-ERR4 for errors); a wrong or
// missing digest gets "PJLINK ERRA\r" and the connection is closed.
using System;
using System.Linq;
using System.Net.Sockets;

namespace Projector
{
    static class PJLink
    {
        private static readonly string[] Inputs = { "11", "12", "31", "32", "33" };
        private static readonly string[] Class2Bodies = { "SNUM", "SVER", "INNM", "IRES", "RRES", "FILT", "RLMP", "RFIL", "SVOL", "MVOL", "FREZ" };

        public static void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new System.IO.BufferedStream(stream);
            var d = Program.Device;
            string key = d.Password == "" ? null : Program.RandomHex(8);
            Program.Write(stream, key == null ? "PJLINK 0\r" : "PJLINK 1 " + key + "\r");
            bool authenticated = key == null;
            string line;
            while ((line = Program.ReadLine(reader, '\r')) != null)
            {
                // After a good digest the spec lets later commands come without one; a digest
                // that is sent is always checked.
                if (key != null && !(authenticated && line.StartsWith("%")))
                {
                    if (line.Length < 32 || !string.Equals(line.Substring(0, 32), Program.Md5(key + d.Password), StringComparison.OrdinalIgnoreCase))
                    {
                        Program.Log("PJLink", line, "PJLINK ERRA");
                        Program.Write(stream, "PJLINK ERRA\r");
                        return;
                    }
                    line = line.Substring(32);
                    authenticated = true;
                }
                string reply = Answer(line);
                Program.Log("PJLink", line, reply);
                Program.Write(stream, reply + "\r");
            }
        }

        public static string Answer(string line)
        {
            if (line.Length < 7 || line[0] != '%' || (line[1] != '1' && line[1] != '2'))
                return "%1" + (line.Length >= 6 ? line.Substring(2, 4) : "XXXX") + "=ERR1";
            string header = line.Substring(0, 2), body = line.Substring(2, 4).ToUpper(), param = line.Substring(7).Trim();
            string prefix = header + body + "=";
            if (line[6] != ' ' || (header == "%1" && Class2Bodies.Contains(body)))
                return prefix + "ERR1";
            var d = Program.Device;
            lock (d.Lock)
            {
                switch (body)
                {
                    case "POWR":
                        if (param == "?") return prefix + (d.PowerOn ? "1" : "0");
                        if (param != "0" && param != "1") return prefix + "ERR2";
                        d.SetPower(param == "1");
                        return prefix + "OK";
                    case "INPT":
                        if (param == "?") return prefix + d.PJLinkInput;
                        if (!Inputs.Contains(param)) return prefix + "ERR2";
                        d.PJLinkInput = param;
                        return prefix + "OK";
                    case "AVMT":
                        if (param == "?") return prefix + (d.AudioMute && d.VideoMute ? "31" : d.VideoMute ? "11" : d.AudioMute ? "21" : "30");
                        if (param.Length != 2 || "123".IndexOf(param[0]) < 0 || "01".IndexOf(param[1]) < 0) return prefix + "ERR2";
                        if (param[0] != '2') d.VideoMute = param[1] == '1';
                        if (param[0] != '1') d.AudioMute = param[1] == '1';
                        return prefix + "OK";
                    case "FREZ":
                        if (param == "?") return prefix + (d.Freeze ? "1" : "0");
                        if (param != "0" && param != "1") return prefix + "ERR2";
                        d.Freeze = param == "1";
                        return prefix + "OK";
                    case "SVOL":
                    case "MVOL":
                        if (param != "0" && param != "1") return prefix + "ERR2";
                        d.Volume = Math.Max(0, Math.Min(100, d.Volume + (param == "1" ? 1 : -1)));
                        return prefix + "OK";
                    case "INNM":
                        return prefix + (param.StartsWith("?") && Inputs.Contains(param.Substring(1)) ? "Input " + param.Substring(1) : "ERR2");
                }
                if (param != "?")
                    return prefix + "ERR2";
                switch (body)
                {
                    case "ERST": return prefix + "000000";
                    case "LAMP": return prefix + d.LampHours + " " + (d.PowerOn ? "1" : "0");
                    case "INST": return prefix + string.Join(" ", Inputs);
                    case "NAME": return prefix + d.Name;
                    case "INF1": return prefix + "Mivatix";
                    case "INF2": return prefix + d.Model;
                    case "INFO": return prefix + "Stand-in projector";
                    case "CLSS": return prefix + "2";
                    case "SNUM": return prefix + d.Serial;
                    case "SVER": return prefix + d.Version;
                    case "IRES": return prefix + (d.PowerOn ? "1920x1080" : "-");
                    case "RRES": return prefix + "1920x1080";
                    case "FILT": return prefix + "0";
                    case "RLMP":
                    case "RFIL": return prefix;
                    default: return prefix + "ERR1";
                }
            }
        }
    }
}
