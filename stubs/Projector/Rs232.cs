// Stand-in for the projector's telnet/RS232-over-TCP control port, as lanlaLia's AsyncRS232
// (through AsyncTelnetLongTail) and ThreadWithState speak it: one command a line,
// "~<id><code> <arg>\r", one reply a line: "P" (done), "F" (refused) or "Ok<value>" (a query).
// The JSON-RPC RawCommand of the control hub is answered here too.
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Projector
{
    static class Rs232
    {
        /// <summary>
        /// Input codes as "~XX12 n" writes them, to the codes "~XX121 1" reads back for the same
        /// source (lanlaLia's InputSourceEnumerator.WriteNumberTable and ReadNumberTable).
        /// </summary>
        private static readonly Dictionary<string, string> InputWriteToRead = new Dictionary<string, string>
        {
            { "1", "7" }, { "2", "1" }, { "4", "6" }, { "5", "2" }, { "6", "3" }, { "9", "4" }, { "10", "5" },
            { "11", "10" }, { "14", "11" }, { "15", "8" }, { "16", "9" }, { "20", "15" }, { "21", "16" },
            { "22", "18" }, { "24", "20" }, { "25", "21" }, { "26", "22" }, { "27", "23" }, { "28", "24" },
            { "29", "25" }, { "30", "26" },
        };

        public static void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new System.IO.BufferedStream(stream);
            string line;
            while ((line = Program.ReadLine(reader, '\r')) != null)
            {
                string reply = Answer(line);
                Program.Log("telnet", line, reply);
                Program.Write(stream, reply + "\r");
            }
        }

        /// <summary>
        /// Any id is answered. A line that is no command, or a code this device does not know, gets "F".
        /// </summary>
        public static string Answer(string line)
        {
            var match = Regex.Match(line.Trim(), @"^~(\d{2})(\d{2,5}) (.+)$");
            if (!match.Success)
                return "F";
            string code = match.Groups[2].Value, arg = match.Groups[3].Value;
            string value = arg.Split(' ')[0];
            bool isSwitch = value == "0" || value == "1";
            var d = Program.Device;
            lock (d.Lock)
            {
                switch (code)
                {
                    case "00": // power, optionally followed by " ~<password>"
                        if (!isSwitch || (arg.Contains("~") && arg != value + " ~" + d.Password)) return "F";
                        d.SetPower(value == "1");
                        return "P";
                    case "124": return Ok(d.PowerOn);
                    case "02": // AV mute
                        if (!isSwitch) return "F";
                        d.AudioMute = d.VideoMute = value == "1";
                        return "P";
                    case "355": return Ok(d.AudioMute && d.VideoMute);
                    case "03": // audio mute (projectors)
                    case "80": // audio mute (flat panels, AIO, control hub)
                        if (!isSwitch) return "F";
                        d.AudioMute = value == "1";
                        return "P";
                    case "356": return Ok(d.AudioMute);
                    case "13": // video mute
                        if (!isSwitch) return "F";
                        d.VideoMute = value == "1";
                        return "P";
                    case "363": return Ok(d.VideoMute);
                    case "12":
                        if (!InputWriteToRead.TryGetValue(value, out var input)) return "F";
                        d.Input = input;
                        return "P";
                    case "121": return "Ok" + d.Input;
                    case "81":
                        if (!int.TryParse(value, out var volume) || volume < 0 || volume > 100) return "F";
                        d.Volume = volume;
                        return "P";
                    case "120": return "Ok" + d.Volume;
                    case "108": return value == "1" ? "Ok" + d.LampHours : "F";
                    case "353": return "Ok" + d.Serial;
                    case "151": return "Ok" + d.Model;
                    case "150": return value == "18" ? "Ok" + (d.PowerOn ? 38 : 25) : "F";
                    case "155": return "Ok0"; // temperature level: normal
                    case "159": return "Ok0"; // fan level: normal
                    case "555": return "Ok" + d.Mac;
                    case "149": return "Ok" + d.Type;
                    case "122": return "Ok" + d.Version;
                    case "221": return "Ok1"; // camera connected
                    case "308": // start ActiveFocus; it finishes at once with status 0 (success)
                        if (!d.PowerOn) return "F";
                        d.ActiveFocusStatus = "0";
                        return "P";
                    case "222": return "Ok" + d.ActiveFocusStatus;
                    case "229": return Ok(d.OsdLocked);
                    case "239": // OSD lock: "1 ~<password>" locks, "2 ~<password>" unlocks
                        var lockMatch = Regex.Match(arg, @"^([12]) ~(\d{4})$");
                        if (!lockMatch.Success || lockMatch.Groups[2].Value != d.Password) return "F";
                        d.OsdLocked = lockMatch.Groups[1].Value == "1";
                        return "P";
                    case "544": return Ok(d.Password != ""); // security password set
                    case "210": // show a message
                        d.Message = arg;
                        return "P";
                    case "140": // message display option
                        d.Settings["140"] = value;
                        return "P";
                    default:
                        return "F";
                }
            }
        }

        private static string Ok(bool value)
        {
            return value ? "Ok1" : "Ok0";
        }
    }
}
