using System;

namespace lanlaLia.Interface
{
    // ------------------ PJLink Response ------------------ //

    /// <summary>
    /// One reply line from a PJLink device, such as "%1POWR=1\r" or "PJLINK ERRA".
    /// </summary>
    public class PJLinkResponse
    {
        // 對應的指令
        public PJLinkCommand RequestCommand { get; set; }

        // 收到的原始回應文字
        public string ResponseLine { get; set; }

        public PJLinkEnumResponseCode ResponseCode { get; set; }

        public DateTime RecvDateTime { get; set; }

        /// <summary>
        /// The four characters after the header class, e.g. "POWR" for "%1POWR=1".
        /// </summary>
        public string CommandBodyString
        {
            get
            {
                if (ResponseLine == null || ResponseLine.Length < 6)
                    return "";
                return ResponseLine.Substring(2, 4);
            }
        }

        /// <summary>
        /// The text after "=" on the first line, e.g. "1" for "%1POWR=1\r". A line without "="
        /// gives its last word, so "PJLINK ERRA" gives "ERRA".
        /// </summary>
        public string ResponseParameter
        {
            get
            {
                if (ResponseLine == null)
                    return "";
                var line = ResponseLine.Split('\r', '\n')[0];
                int pos = line.IndexOf('=');
                if (pos >= 0)
                    return line.Substring(pos + 1);
                pos = line.LastIndexOf(' ');
                return pos >= 0 ? line.Substring(pos + 1) : line.Trim();
            }
        }
    }
}
