/*
 * Drives a device over a line-based text command channel held in an AsyncTelnetLongTail client,
 * which the constructor creates and opens and Close closes. Every query and setting goes through
 * ReadCore, which appends CRLF to the command and returns the reply, or an empty string on any
 * exception. Getters pass the reply to TryParseResponse, keep the text after its last comma, and
 * return it only if it passes a check; otherwise they return an empty string. Setters return the
 * raw reply. Connect checks the port, reads a prompt and requires a valid software version,
 * closing the client when any step fails.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using static lanlaLia.Lib.AsyncTelnetLongTail;

namespace lanlaLia.Interface
{
    public class AsyncCalibre
    {
        /// <summary>
        /// Appended by ReadCore to every command, so each call sends one CRLF-terminated line.
        /// </summary>
        const string EndingCharacter = "\r\n";
        /// <summary>
        /// Used only to prefix log messages.
        /// </summary>
        string _hostname;
        int _port;
        /// <summary>
        /// Shared by all calls; opened in the constructor and closed by Close, including when
        /// Connect fails.
        /// </summary>
        Lib.AsyncTelnetLongTail _tclong;

        public static Boolean TryParseCommandLine(string cmdLine)
        {
            return true;
        }

        /// <summary>
        /// The client is opened here, before Connect is called; the port defaults to 30000.
        /// </summary>
        public AsyncCalibre(string ip, int port = 30000)
        {
            _hostname = ip;
            _port = port;
            _tclong = new Lib.AsyncTelnetLongTail();
            _tclong.OpenClient(ip, port, false);
        }

        /// <summary>
        /// Returns true only after three steps in order: the port check, a read with an empty
        /// command whose reply is only logged as the prompt, and a version query that must give a
        /// non-empty version. Each step is timed with DateTime.Now, and the time is logged.
        /// </summary>
        public Boolean Connect()
        {
            var time = DateTime.Now;
            var diff = DateTime.Now - time;
            var method = "Connect";
            // A failed port check closes the client and skips both reads.
            if (!Alive())
            {
                diff = DateTime.Now - time;
                LogWriteLine(method, $"Alive FALSE. Time:{diff}");
                Close();
                return false;
            }
            diff = DateTime.Now - time;
            LogWriteLine(method, $"Alive TRUE. Time:{diff}");

            time = DateTime.Now;
            var prompt = ReadCore("");
            diff = DateTime.Now - time;
            LogWriteLine(method, $"Read propmpt:{prompt} ,Time:{diff}");

            time = DateTime.Now;
            var sw = GetSoftwarVersion();
            diff = DateTime.Now - time;
            LogWriteLine(method, $"Read version:{sw} ,Time:{diff}");

            // An empty version comes from a failed read, a reply with no usable comma, or text
            // that is not a version; each of these closes the client.
            if (sw == "")
            {
                Close();
                return false;
            }

            return true;
        }

        public void Close()
        {
            _tclong.CloseClient();
        }

        public Boolean Alive()
        {
            // Reports whatever OpenPort returns; Connect uses it as its first gate.
            return _tclong.OpenPort();
        }

        /// <summary>
        /// Returns the reply to the command; exceptions are swallowed, so a failed read gives an
        /// empty string.
        /// </summary>
        public string ReadCore(string cmd)
        {
            string rtnStr = "";

            try
            {
                // For example, "get on" is sent as "get on\r\n", and an empty cmd sends only CRLF.
                var cmd2 = cmd + EndingCharacter;
                rtnStr = _tclong.Read(cmd2);
            }
            catch (Exception)
            {
            }
            return rtnStr;
        }

        /// <summary>
        /// The value after the last comma, with spaces turned into dots, must parse as a
        /// System.Version, which needs two to four numeric parts. "1 2 3" becomes "1.2.3", passes,
        /// and "1 2 3" is returned unchanged; a lone "5" fails and gives an empty string.
        /// </summary>
        public string GetSoftwarVersion()
        {
            string outOP = "";
            var cmd = "sys read_revision";
            var resp = ReadCore(cmd);
            var rtnVal_ver = TryParseResponse(resp);
            if (rtnVal_ver != "")
            {
                var strTmp = rtnVal_ver.Replace(" ", ".");
                Version v;
                if (Version.TryParse(strTmp, out v))
                {
                    outOP = rtnVal_ver;
                }
            }
            return outOP;
        }

        /// <summary>
        /// Only a parsed value of exactly "0" or "1" is returned; anything else, including a failed
        /// read, gives an empty string.
        /// </summary>
        public string GetPowerState()
        {
            string outOP = "";
            var cmd = "get on";
            var resp = ReadCore(cmd);
            var rtnVal = TryParseResponse(resp);
            if (rtnVal != "")
            {
                if (rtnVal == "0" || rtnVal == "1")
                {
                    outOP = rtnVal;
                }
                else
                {
                    outOP = "";
                }
            }

            return outOP;
        }

        /// <summary>
        /// Returns the parsed value only if IsValidMACAddress accepts it, for example
        /// "00-1A-2B-3C-4D-5E" or "001A.2B3C.4D5E"; otherwise it returns an empty string.
        /// </summary>
        public string GetMacAddress()
        {
            string outOP = "";
            string cmd = "read mac";
            var resp = ReadCore(cmd);
            string macstr = TryParseResponse(resp);
            if (macstr != "")
            {
                if (IsValidMACAddress(macstr))
                {
                    outOP = macstr;
                }
            }
            return outOP;
        }

        #region Set

        /// <summary>
        /// Each setter sends "set &lt;name&gt; &lt;value&gt;" and returns the reply as received,
        /// without comma parsing; an empty string means the read failed. SetGamma uses the name
        /// input_gamma.
        /// </summary>
        public string SetDisplayMode(int mode)
        {
            string outOP = "";
            var cmd = $"set display_mode {mode}";
            var resp = ReadCore(cmd);
            if (resp.ToUpper() == "OK")
            {
            }
            outOP = resp;
            return outOP;
        }

        public string SetBrightness(int brightness)
        {
            string outOP = "";
            var cmd = $"set brightness {brightness}";
            var resp = ReadCore(cmd);
            if (resp.ToUpper() == "OK")
            {
            }
            outOP = resp;
            return outOP;
        }

        public string SetContrast(int contrast)
        {
            string outOP = "";
            var cmd = $"set contrast {contrast}";
            var resp = ReadCore(cmd);
            if (resp.ToUpper() == "OK")
            {
            }
            outOP = resp;
            return outOP;
        }

        public string SetSharpness(int sharpness)
        {
            string outOP = "";
            var cmd = $"set sharpness {sharpness}";
            var resp = ReadCore(cmd);
            if (resp.ToUpper() == "OK")
            {
            }
            outOP = resp;
            return outOP;
        }

        public string SetGamma(int gamma)
        {
            string outOP = "";
            var cmd = $"set input_gamma {gamma}";
            var resp = ReadCore(cmd);
            if (resp.ToUpper() == "OK")
            {
            }
            outOP = resp;
            return outOP;
        }

        public string SetLEDBrightness(int brightness)
        {
            string outOP = "";
            var cmd = $"set led_brightness {brightness}";
            var resp = ReadCore(cmd);
            if (resp.ToUpper() == "OK")
            {
            }
            outOP = resp;
            return outOP;
        }
        #endregion

        #region private

        /// <summary>
        /// Null or empty strings are rejected before the regex. The pattern accepts six hex pairs
        /// separated by colons or dashes, or three dot-separated groups of four hex digits.
        /// </summary>
        private bool IsValidMACAddress(string str)
        {
            if (str == null || str == "")
                return false;
            string _sPattern = "^([0-9A-Fa-f]{2}[:-]){5}([0-9A-Fa-f]{2})|([0-9a-fA-F]{4}\\.[0-9a-fA-F]{4}\\.[0-9a-fA-F]{4})$";
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(_sPattern);
            return reg.IsMatch(str);
        }

        /// <summary>
        /// Everything after the last comma is returned with CR and LF removed. When there is no
        /// comma, or the comma is the first character, failReturn is returned. A null rawResp
        /// throws.
        /// </summary>
        private string TryParseResponse(string rawResp, string failReturn = "")
        {
            string rtnStr = failReturn;
            int LastIndex = rawResp.LastIndexOf(',');
            if (LastIndex > 0)
            {
                // For "x,y,12\r\n" the last comma is at index 3, so "12" is returned.
                rtnStr = rawResp.Substring(LastIndex + 1).Replace("\r", "").Replace("\n", "");
            }
            return rtnStr;
        }

        private void LogWriteLine(string method, string str)
        {
            // Messages read "<host> <MONITOR> <AsyncCalibre> [<method>]:<text>" and are passed to
            // SingletonCmd.Instance.BroadcastMsg.
            SingletonCmd.Instance.BroadcastMsg($"{_hostname} <MONITOR> <AsyncCalibre> [{method}]:{str}");
        }
        #endregion
    }
}
