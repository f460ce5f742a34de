/*
 * Drives a display over a telnet-style text link held by an AsyncTelnetLongTail, which the
 * constructor opens, by sending "~"-prefixed command strings and turning the replies into values.
 * Most public methods go through Read, which adds a carriage return, sends the command and reduces
 * the reply to the upper-case text on its first line after the last '>'. The Set and Read wrappers
 * then match that text or strip "OK" from it. ReadTelnet and ReadSystemVersion keep the raw reply
 * instead, and ReadInfo uses the link's own ReadInfo call. The public fields emptyReturn and
 * commandState are shared with callers: once an empty reply has been seen, Read and ReadTelnet
 * send nothing while commandState is 2.
 */
using lanlaLia.Lib;
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace lanlaLia.Interface
{
    public class AsyncRS232
    {
        /// <summary>
        /// Host and port are kept so the WriteInitPacket setter can reopen the link to the same
        /// endpoint.
        /// </summary>
        private string _Hostname;
        private int _Port;
        private bool _WriteInitPacket = false;
        /// <summary>
        /// The single link that carries every command; its response_info log is copied out after
        /// reads.
        /// </summary>
        private AsyncTelnetLongTail _tclong;
        /// <summary>
        /// Copied from the link's response_info after each Read and ReadInfo, so it holds whatever
        /// the link logged rather than the cleaned reply.
        /// </summary>
        public string rawhistory = "";

        /// <summary>
        /// Set to true by ReadAsyncTelnet when the link returns an empty string, and nothing in
        /// this class sets it back to false. While commandState is 2, it makes Read and ReadTelnet
        /// return "" without sending anything.
        /// </summary>
        public bool emptyReturn = false;
        /// <summary>
        /// Holds one of the CommandState values and starts as monitor (1). Here only the value 2
        /// has an effect, through the empty-reply guard.
        /// </summary>
        public int commandState = 1;

        /// <summary>
        /// Values of commandState: who is using the link, the poll loop or a user command.
        /// </summary>
        public static class CommandState
        {
            public const int monitor = 1;
            public const int external = 2;
        }

        /// <summary>
        /// Checks a typed command line against five accepted shapes, each starting with "~" and two
        /// digits. The first is a 2–4 digit code, a space and a signed number of up to four digits
        /// ("~0012 3" matches). The second is code 210 with 1–30 Basic Latin characters. The third
        /// and fourth are codes 78 and 00 with 0 or 1, then "~" and four digits. The fifth is code
        /// 239 with 0–2, then "~" and four digits. Null input makes Regex.IsMatch throw
        /// ArgumentNullException, which the catch turns into false.
        /// </summary>
        public static bool TryParseCommandLine(string cmdLine)
        {
            try { 
            if (Regex.IsMatch(cmdLine, "^~[0-9]{2}[0-9]{2,4} [-]?[0-9]{1,4}$")
                 || Regex.IsMatch(cmdLine, "^~[0-9]{2}210 [\\p{IsBasicLatin}]{1,30}$")
                 || Regex.IsMatch(cmdLine, "^~[0-9]{2}78 [0-1] ~[0-9]{4}$")
                 || Regex.IsMatch(cmdLine, "^~[0-9]{2}00 [0-1] ~[0-9]{4}$")
                 || Regex.IsMatch(cmdLine, "^~[0-9]{2}239 [0-2] ~[0-9]{4}$"))
            {
                return true;
            }
            } catch (Exception)
            {

            }
            return false;
        }
        /// <summary>
        /// Asks the link to connect straight away (port 23 unless given), so Close is needed to
        /// release it.
        /// </summary>
        public AsyncRS232(string Hostname, int port = 23, bool WriteInitPacket = false)
        {
            _Hostname = Hostname;
            _Port = port;
            _WriteInitPacket = WriteInitPacket;
            _tclong = new AsyncTelnetLongTail();
            _tclong.OpenClient(_Hostname, _Port, _WriteInitPacket);
            return;
        }

        /// <summary>
        /// Closes the link; in this class only the WriteInitPacket setter opens it again.
        /// </summary>
        public void Close() {
            _tclong.CloseClient();
            return;
        }

        /// <summary>
        /// Whether the init packet is sent on connecting. Changing it reconnects, so the next
        /// command goes over a link opened the new way.
        /// </summary>
        public bool WriteInitPacket
        {
            get { return _WriteInitPacket; }
            set
            {
                if (_WriteInitPacket == value)
                    return;
                _WriteInitPacket = value;
                _tclong.CloseClient();
                _tclong.OpenClient(_Hostname, _Port, _WriteInitPacket);
            }
        }

        public bool Alive()
        {
            return _tclong.OpenPort();
        }

        /// <summary>
        /// Entry point for the command wrappers; Write forwards here too, so set commands get the
        /// same guard and reply cleanup.
        /// </summary>
        public string Read(string message)
        {
              return ReadAsyncTelnet(message);
        }

        private string ReadAsyncTelnet(string message)
        {
            // After an empty reply, while a user command holds the link (state 2), skip the link
            // and report an empty reply.
            if (commandState == 2 && emptyReturn)
            {
                return "";
            }
            try
            {
                // The carriage return is appended here, so callers pass bare commands such as
                // "~0000 1".
                string retString = _tclong.Read(message + "\r");
                Console.WriteLine(String.Format("{0} {1} {2}", message

                  , message.Length, retString));
                // Refreshed before the empty check and the cleanup, so it reflects this exchange
                // even when the cleaned result is "".
                rawhistory = _tclong.response_info;
                Console.WriteLine("_tclong.response_info " + _tclong.response_info);
                // acknowledge with > 
                // regardless of the length of a string returned

                // initial TV proj connection does not have 0 or 1 
                // or OK or Atted to status read command
                if (retString.Length == 0)
                    emptyReturn = true;

                // Only the text on the first line after its last '>' survives. For "p>ok1\r\n",
                // ".*>" leaves "ok1\r\n". The \r and \n patterns then drop the line break and
                // everything after it, and "/.*" would cut anything after a slash. Trim and
                // ToUpper give "OK1", the form the switch statements compare against. emptyReturn
                // was decided on the raw reply, so a reply that only cleans down to "" does not
                // set it.
                retString = Regex.Replace(retString, ".*>", "");
                retString = Regex.Replace(retString, @"\r.*", "");
                retString = Regex.Replace(retString, @"\n.*", "");
                retString = Regex.Replace(retString, @"/.*", "");

                retString = retString.Trim().ToUpper();
                Console.WriteLine("ReadAsyncTelnet " + retString);
                return retString;
            }
            catch (Exception e)
            {
                // Any failure, including a throw from the link, is logged and returned as "",
                // which most wrappers treat like an unrecognised reply.
                Console.WriteLine("RS232 exception: {0}", e.Message);
            }
            return "";
        }

        /// <summary>
        /// Same guard and carriage return as Read, but the raw reply is returned untouched so
        /// callers can read several lines; a failure gives "".
        /// </summary>
        public string ReadTelnet(string message)
        {
            if (commandState == 2 && emptyReturn)
            {
                return "";
            }
            try
            {
                string retString = _tclong.Read(message + "\r");

                return retString;
            }
            catch (Exception e)
            {
                Console.WriteLine("ReadTelnet exception: {0}", e.Message);
            }
            return "";
        }

        public void ClearInfo()
        {
            _tclong.response_info = "";

            return;
        }

        /// <summary>
        /// Sends the same query as ReadPowerState, but through the link's ReadInfo call and without
        /// the commandState guard. The reply gets the same cleanup as in Read, and emptyReturn is
        /// left alone.
        /// </summary>
        public string ReadInfo()
        {
            try
            {
                string retString = _tclong.ReadInfo("~00124 1\r");
                Console.WriteLine("ReadInfo " + retString);
                rawhistory = _tclong.response_info;
                Console.WriteLine("_tclong.response_info " + _tclong.response_info);
                // acknowledge with > 
                // regardless of the length of a string returned

                // initial TV proj connection does not have 0 or 1 
                // or OK or Atted to status read command
                retString = Regex.Replace(retString, ".*>", "");
                retString = Regex.Replace(retString, @"\r.*", "");
                retString = Regex.Replace(retString, @"\n.*", "");
                retString = Regex.Replace(retString, @"/.*", "");

                retString = retString.Trim().ToUpper();
                Console.WriteLine("ReadInfo " + retString);
                return retString;
            }
            catch (Exception e)
            {
                Console.WriteLine("RS232 exception: {0}", e.Message);
            }
            return "";
        }


        /// <summary>
        /// Set commands reuse Read, so they also return the cleaned reply.
        /// </summary>
        private string Write(string message)
        {
            return Read(message);
        }

        /// <summary>
        /// Returns the cleaned reply to the power command, or "" if it was blocked or failed.
        /// </summary>
        public string SetPowerState(bool isOn)
        {
            var ret = "";
            if (isOn)
            {
                ret = Read("~0000 1");
            }
            else
            {
                ret = Read("~0000 0"); // power off
            }
            return ret;
        }

        /// <summary>
        /// "OK0" gives 0 and "OK1" gives 1. Anything else, including "" from a failure or the
        /// guard, gives 4.
        /// </summary>
        public int ReadPowerState()
        {
            string ret = Read("~00124 1");
            switch (ret)
            {
                case "OK0":
                    return 0;
                case "OK1":
                    return 1;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// Each mute read maps "OK0" and "OK1" to the off and on member of its kind, and anything
        /// else, including "", to Unavailable.
        /// </summary>
        public StateEnum.MuteStates ReadAVMuteState()
        {
            string ret = Read("~00355 1");
            switch (ret)
            {
                case "OK0":
                    return StateEnum.MuteStates.AVmuteOff;
                case "OK1":
                    return StateEnum.MuteStates.AVmuteOn;
                default:
                    return StateEnum.MuteStates.Unavailable;
            }
        }

        public StateEnum.MuteStates ReadMuteState()
        {
            var ret = Read("~00356 1");
            switch (ret)
            {
                case "OK0":
                    return StateEnum.MuteStates.AmuteOff;
                case "OK1":
                    return StateEnum.MuteStates.AmuteOn;
                default:
                    return StateEnum.MuteStates.Unavailable;
            }
        }

        public StateEnum.MuteStates ReadVideoMuteState()
        {
            var ret = Read("~00363 1");
            switch (ret)
            {
                case "OK1":
                    return StateEnum.MuteStates.VmuteOn;
                case "OK0":
                    return StateEnum.MuteStates.VmuteOff;
                default:
                    return StateEnum.MuteStates.Unavailable;
            }
        }
        /// <summary>
        /// Lamp numbers outside 1..8 return -2 without sending. A reply of "F" gives -4, and a
        /// reply that is empty once "OK" is removed gives -5. Otherwise the digits are parsed, so
        /// "OK1500" gives 1500.
        /// </summary>
        public int ReadLampHours(int lampno)
        {
            if (lampno > 8 || lampno <= 0)
                return -2;
            string ret = Read("~00108 " + lampno.ToString());
            if (ret == "F")
                return -4;
            ret = ret.Replace("OK", "");
            if (ret == "")
                return -5;

            // TryParse writes 0 to hour when it fails, so a non-numeric reply returns 0 rather
            // than -3.
            int hour = -3;
            int.TryParse(ret, out hour);
            return hour;
        }
        
        /// <summary>
        /// HV73
        /// </summary>
        public string SetIFPMuteState(StateEnum.MuteStates cmd)
        {
            var ret = "";

            // The combined members send audio first, then video, and return both cleaned replies
            // joined with no separator. A member without a case returns the text "Not supported
            // command" without sending.
            switch (cmd)
            {
                case StateEnum.MuteStates.VmuteOff:
                    ret += Write("~0013 0");    // video mute off
                    break;
                case StateEnum.MuteStates.VmuteOn:
                    ret += Write("~0013 1");    // video mute on
                    break;
                case StateEnum.MuteStates.AmuteOff:
                    ret += Write("~0080 0");    // audio mute off
                    break;
                case StateEnum.MuteStates.AmuteOn:
                    ret += Write("~0080 1");    // audio mute on
                    break;
                case StateEnum.MuteStates.AVmuteOff:
                    ret += Write("~0080 0");    // audio mute off
                    ret += Write("~0013 0");    // video mute off
                    break;
                case StateEnum.MuteStates.AVmuteOn:
                    ret += Write("~0080 1");    // audio mute on
                    ret += Write("~0013 1");    // video mute on
                    break;
                default:
                    return "Not supported command";
            }
            return ret;
        }

        /// <summary>
        /// Only the audio members are handled here; the video and combined members fall to the
        /// default text.
        /// </summary>
        public string SetAIO163MuteState(StateEnum.MuteStates cmd)
        {
            var ret = "";

            switch (cmd)
            {
                case StateEnum.MuteStates.AmuteOff:
                    ret += Write("~0080 0");    // audio mute off
                    break;
                case StateEnum.MuteStates.AmuteOn:
                    ret += Write("~0080 1");    // audio mute on
                    break;
                default:
                    return "Not supported command";
            }
            return ret;
        }

        /// <summary>
        /// The combined members send the single "~0002" command, while the audio members use
        /// "~0080".
        /// </summary>
        public string SetOCHubMuteState(StateEnum.MuteStates cmd)
        {
            var ret = "";

            switch (cmd)
            {
                case StateEnum.MuteStates.AmuteOff:
                    ret += Write("~0080 0");    // audio mute off
                    break;
                case StateEnum.MuteStates.AmuteOn:
                    ret += Write("~0080 1");    // audio mute on
                    break;
                case StateEnum.MuteStates.AVmuteOff:
                    ret += Write("~0002 0");    // audio mute off
                    break;
                case StateEnum.MuteStates.AVmuteOn:
                    ret += Write("~0002 1");    // audio mute on
                    break;
                default:
                    return "Not supported command";
            }
            return ret;
        }

        /// <summary>
        /// The video members send nothing and return "". The audio members use "~0003" and the
        /// combined members "~0002".
        /// </summary>
        public string SetMuteState(StateEnum.MuteStates cmd)
        {
            var ret = "";

            switch (cmd)
            {
                case StateEnum.MuteStates.VmuteOff:
                    break;
                case StateEnum.MuteStates.VmuteOn:
                    break;
                case StateEnum.MuteStates.AmuteOff:
                    ret += Write("~0003 0");    // audio mute off
                    break;
                case StateEnum.MuteStates.AmuteOn:
                    ret += Write("~0003 1");    // audio mute on
                    break;
                case StateEnum.MuteStates.AVmuteOff:
                    ret += Write("~0002 0");    // audio mute off
                    break;
                case StateEnum.MuteStates.AVmuteOn:
                    ret += Write("~0002 1");    // audio mute on
                    break;
                default:
                    return "Not supported command";
            }
            return ret;
        }

        /// <summary>
        /// When the reply has "OK", every "OK" is removed. Otherwise the cleaned reply is returned
        /// unchanged, so an error reply reaches the caller as text.
        /// </summary>
        public string SetInputSource(string inptIdx)
        {
            try
            {
                String ret = Read("~0012 " + inptIdx);
                if (ret.Contains("OK"))
                {
                    return ret.Replace("OK", "");
                }
                else
                {
                    return ret;
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Unlike SetInputSource, a reply without "OK" gives "", the same as a failed read.
        /// </summary>
        public string ReadInputSource()
        {
            try
            {
                String ret = Read("~00121 1");
                if (ret.Contains("OK"))
                {
                    return ret.Replace("OK", "");
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        public string ReadSerialNumber()
        {
            try
            {
                String ret = Read("~00353 1");
                if (ret.Contains("OK"))
                {
                    // Replace removes every "OK", not only a leading one, so "OKA1" gives "A1".
                    return ret.Replace("OK", "");
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        public string ReadIFPModelName()
        {
            try
            {
                String ret = Read("~00151 3");
                if (ret.Contains("OK"))
                {
                    return ret.Replace("OK", "");
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        public string ReadRegulatoryModelName()
        {
            try
            {
                String ret = Read("~00151 3");
                if (ret.Contains("OK"))
                {
                    return ret.Replace("OK", "");
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// A reply such as "OK45.5C" loses "OK" and "C", then everything from the first '.', and
        /// "45" parses to 45. The "C" matches because Read has already upper-cased the reply.
        /// </summary>
        public int ReadTemperature()
        {
            try
            {
                string temperature = Read("~00150 18");
                int temperatureValue = -1;
                temperature = temperature.Replace("OK", "").Replace("C","");
                // An empty remainder gives -2. A value outside 1..130, including the 0 that
                // TryParse leaves for a non-number, gives -1.
                if (temperature == "")
                    return -2;
                if (temperature.Contains("."))
                    temperature = temperature.Substring(0,temperature.IndexOf("."));
                int.TryParse(temperature.Trim(), out temperatureValue);
                if (temperatureValue <=0 || temperatureValue > 130)
                    return -1;
                return temperatureValue;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// The level reads, and the camera and focus methods below, return the text without "OK"
        /// when it is present, and otherwise the cleaned reply as is.
        /// </summary>
        public string ReadTemperatureLevel()
        {
            try
            {
                string level = Read("~00155 1");
                if (level.Contains("OK"))
                {
                    return level.Replace("OK", "");
                }
                else
                {
                    return level;
                }
            }
            catch
            {
                return "";
            }
        }

        public string ReadFanLevel()
        {
            try
            {
                string level = Read("~00159 1");
                if (level.Contains("OK"))
                {
                    return level.Replace("OK", "");
                }
                else
                {
                    return level;
                }
            }
            catch
            {
                return "";
            }
        }

        public string ReadMacAddress()
        {
            try
            {
                string mac = Read("~00555 1");
                if (mac.Contains("OK"))
                {
                    return mac.Replace("OK", "");
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        public string ReadCameraStatus()
        {
            try
            {
                string mac = Read("~00221 1");
                if (mac.Contains("OK"))
                {
                    return mac.Replace("OK", "");
                }
                else
                {
                    return mac;
                }
            }
            catch
            {
                return "";
            }
        }

        public string StartActiveFocus()
        {
            try
            {
                string mac = Read("~00308 3");
                if (mac.Contains("OK"))
                {
                    return mac.Replace("OK", "");
                }
                else
                {
                    return mac;
                }
            }
            catch
            {
                return "";
            }
        }

        public string ReadActiveFocusStatus()
        {
            try
            {
                string mac = Read("~00222 1");
                if (mac.Contains("OK"))
                {
                    return mac.Replace("OK", "");
                }
                else
                {
                    return mac;
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Uses ReadTelnet because the version sits on one of several lines that Read's cleanup
        /// would drop. Each line is lower-cased and checked for the keywords in list order. The
        /// first hit returns the text after that keyword, taken from the original line and trimmed.
        /// For example, "\"Main Version\" X1" matches the 14-character keyword at 0 and gives "X1".
        /// No match gives "".
        /// </summary>
        public string ReadSystemVersion()
        {
            var respKeyword = new System.Collections.Generic.List<string>()
            {
                "\"fw version\"",
                "\"main version\"",
                "ok"
            };
            try
            {
                string ret = ReadTelnet("~00122 1");
                // Splitting on '\r' leaves any '\n' at the start of the next line; Trim removes it
                // from the returned text.
                var recs = ret.Split('\r').ToList();
                string rec = "";
                foreach (var line in recs)
                {
                    var tmp = line.ToLower();
                    foreach (var keyword in respKeyword)
                    {
                        int idx = tmp.IndexOf(keyword);
                        if (idx >= 0)
                        {
                            rec = line.Substring(idx + keyword.Length).Trim();
                            return rec;
                        }
                    }
                }
                return rec;
            }
            catch
            {
                return "";
            }
        }

        // HV73 only 
        public string ReadOSDLockStatus()
        {
            try
            {
                // Same shape as the other reads: the text without "OK", or "" when the reply lacks
                // it.
                string ret = Read("~00229 1");
                if (ret.Contains("OK"))
                {
                    return ret.Replace("OK", "");
                }
                else
                {
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }

        // HV73 only 
        public string SetOSDLock(string pw, bool isLock)
        {
            // isLock true sends 1 and false sends 2, so isLock false with password "1234" sends
            // "~00239 2 ~1234". With a four-digit password the line matches the 239 shape in
            // TryParseCommandLine.
            int lockStatus = isLock ? 1 : 2;
            try
            {
                string ret = Read(string.Format("~00239 {0} ~{1}", lockStatus, pw));
                return ret;
            }
            catch
            {
                return "";
            }
        }


        public string GetSecurityPasswordStatus()
        {
            try
            {
                // Returns the cleaned reply as is, with "OK" left in.
                string ret = Read("~00544 5");
                return ret;
            }
            catch
            {
                return "";
            }
        }
    }
}
