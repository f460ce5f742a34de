using System;
using System.Text;

namespace lanlaLia.Interface
{
    // ------------------ PJLink Command ------------------ //

    public class PJLinkCommand
    {
        public PJLinkCommand()
        {
            this.Timeout = 2 * 1000; // 2秒
            this.Tag = "";
            this.RetryCount = 3;
        }

        /// <summary>
        /// SerialNumber is left at 0, not -1, so callers have to set it before scheduling.
        /// </summary>
        public PJLinkCommand(PJLinkEnumHeaderClass hc, PJLinkEnumCommandBody body, string param)
        {
            this.HeaderClass = hc;
            this.CommandBody = body;
            this.Separator = PJLinkEnumSeparator.Space;
            this.Parameter = param;
            this.Timeout = 2 * 1000; // 2秒
            this.Tag = "";
            this.RetryCount = 3;
        }

        // 指令 header class
        // 可能值為: PJLinkEnumHeaderClass.Normal, PJLinkEnumHeaderClass.ClassII
        public PJLinkEnumHeaderClass HeaderClass { get; set; }

        // 指令主文
        public PJLinkEnumCommandBody CommandBody { get; set; }

        // 分隔符
        // 可能值為: PJLinkEnumSeparator.Space, PJLinkEnumSeparator.QuestionMark, PJLinkEnumSeparator.Equal
        public PJLinkEnumSeparator Separator { get; set; }

        // 參數
        // 可以是文數字, 空白, 問號等字元, 若指令不需要附加參數則設為空字串
        public string Parameter { get; set; }

        // 指令文字尾端自動加上 [CR] (\r)
        public string CommandLine
        {
            get
            {
                var cmdLine =
                    PJLinkEnumExtensions.GetString(this.HeaderClass) +
                    PJLinkEnumExtensions.GetString(this.CommandBody) +
                    PJLinkEnumExtensions.GetString(this.Separator) +
                    this.Parameter + "\r";

                return cmdLine;
            }
        }

        // 指令的序號 (0-255), -1 表示尚未排程發送
        public int SerialNumber { get; set; }

        /*-----------------------------------------------*/

        // PJLink指令的timeout毫秒數
        public int Timeout { get; set; }

        // 任意標籤 (可做為後續操作的id使用)
        public string Tag { get; set; }

        /*
         * 是否重複發送次數, 每疊加一次則耗時 這裡設為 3次, 3 * 2 = 6秒
         */
        public int RetryCount { get; set; }

        // 發送時間
        public DateTime SendDateTime { get; set; }

        /// <summary>
        /// 是否已完成
        /// 包含正確回應與失敗收回兩種情況
        /// </summary>
        public bool IsCompleted { get; set; }

        // 收到的對方回應
        public PJLinkResponse Response { get; set; }

        /// <summary>
        /// 把字串轉為 PJLink 指令
        /// 如果轉換失敗則回傳null
        /// </summary>
        public static PJLinkCommand TryParseCommandLine(string cmdLine)
        {
            // Needs more than 7 characters: 2 for the header class, 4 for the body, 1 for the
            // separator and at least one parameter character, for example "%1POWR 1".
            if (cmdLine.Length > 7)
            {
                var hc = PJLinkEnumParser.ParseHeaderClass(cmdLine.Substring(0, 2));
                var body = PJLinkEnumParser.ParseCommandBody(cmdLine.Substring(2, 4));
                var sep = PJLinkEnumParser.ParseSeparator(cmdLine.Substring(6, 1));
                // Any trailing "\r" is kept as part of the parameter, so CommandLine would then
                // end with two of them.
                var param = cmdLine.Substring(7);

                // An empty parameter can't reach this check, because the length test already
                // demands one; a parsed command therefore always has a parameter.
                if (hc != PJLinkEnumHeaderClass.None
                    && body != PJLinkEnumCommandBody.None
                    && sep != PJLinkEnumSeparator.None
                    && param != "")
                {
                    // This constructor sets Separator to Space, the one a PJLink command takes ("="
                    // only starts a reply), so a "?" or "=" typed in its place is normalised.
                    var command = new PJLinkCommand(hc, body, param);
                    return command;
                }
            }
            return null;
        }
    }
}
