/*
 * Builds and parses the command-line switches a client executable takes, using each enum member's
 * Description attribute as the literal token, either a switch name or a hide/show value. The
 * Create methods join a switch token and its value with one space. TryParse reverses this: it
 * splits on spaces and turns tokens back into enum keys with their values. Both directions read
 * tokens through GetString, so changing a Description changes what is written and what is
 * recognized. The lookup table used for parsing is built on the first TryParse call and kept for
 * the life of the process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Mivatix.Utility.Model
{
    /// <summary>
    /// 客戶端執行時，帶的參數值
    /// 
    /// </summary>
    public enum HybridGatewayCommandLineEnum
    {
        /// <summary>
        /// 傳入執行檔的參數，關閉登入畫面
        /// 使用方式：.exe -visibility hide
        /// </summary>
        [Description("-visibility")]
        CmdKey_Visibility = 0,
        /// <summary>
        /// Arg_Hide and Arg_Show are values for the visibility switch, not switches. They still
        /// land in the parse table, so a bare hide or show token matches a key and is then ignored
        /// by TryParse's default branch.
        /// </summary>
        [Description("hide")]
        Arg_Hide = 1, // 傳入執行檔的參數，關閉登入畫面
        [Description("show")]
        Arg_Show = 2,

        /// <summary>
        /// 傳入執行檔的參數，改變語系
        /// 使用方式：.exe -language zh-TW
        /// </summary>
        [Description("-language")]
        CmdKey_Language = 3,

        /// <summary>
        /// 關閉程式的參數 
        /// 使用方式： .exe -close
        /// </summary>
        [Description("-close")]
        CmdKey_Close = 5,

        /// <summary>
        /// 傳入執行檔的參數，送入 所需要的 accountID
        /// 使用方式：.exe -acctID 12345678
        /// </summary>
        [Description("-acctID")]
        CmdKey_AcctID = 6,

        /// <summary>
        /// 傳入執行檔的參數，送入 所需要的 acctEmail
        /// 使用方式：.exe -acctEmail address
        /// </summary>
        [Description("-acctEmail")]
        CmdKey_AcctEmail = 7,
    }

    public static class HybridGatewayCommandLineHelper
    {
        /// <summary>
        /// Maps each Description token back to its enum member. It is null until the first TryParse
        /// call fills it, and lookups are case-sensitive because the default string comparer is
        /// used.
        /// </summary>
        private static Dictionary<string, HybridGatewayCommandLineEnum> _cmdLineTable;

        /// <summary>
        /// Create string of visible / invisible.
        /// </summary>
        /// <param name="isShow"></param>
        /// <returns></returns>
        public static string CreateVisibilityCmdLine(bool isShow)
        {
            // Example: true gives "-visibility show" and false gives "-visibility hide".
            return GetString(HybridGatewayCommandLineEnum.CmdKey_Visibility) + " " +
                (isShow ? GetString(HybridGatewayCommandLineEnum.Arg_Show)
                            : GetString(HybridGatewayCommandLineEnum.Arg_Hide));
        }

        /// <summary>
        /// Create string of close.
        /// </summary>
        /// <returns></returns>
        public static string CreateClosCmdLine()
        {
            // The close switch carries no value, so the result is the bare token.
            return GetString(HybridGatewayCommandLineEnum.CmdKey_Close);
        }

        /// <summary>
        /// Create string of change language.
        /// </summary>
        /// <param name="langName"></param>
        /// <returns></returns>
        public static string CreateChangeLanguageCmdLine(string langName)
        {
            // The value is appended as is, with no quoting, so a value containing a space would be
            // split by the string overload of TryParse and only its first part kept.
            return GetString(HybridGatewayCommandLineEnum.CmdKey_Language) + " " + langName;
        }

        /// <summary>
        /// Create string of account ID.
        /// </summary>
        /// <param name="acctID"></param>
        /// <returns></returns>
        public static string CreateAccountIDCmdLine(string acctID)
        {
            return GetString(HybridGatewayCommandLineEnum.CmdKey_AcctID) + " " + acctID;
        }

        public static string CreateAccountEmailCmdLine(string emailAddr)
        {
            return GetString(HybridGatewayCommandLineEnum.CmdKey_AcctEmail) + " " + emailAddr;
        }

        /// <summary>
        /// Parse string of command line.
        /// </summary>
        /// <param name="cmdLine"></param>
        /// <returns></returns>
        public static Dictionary<HybridGatewayCommandLineEnum, string> TryParse(string cmdLine)
        {
            // Splits on single spaces only; runs of spaces give empty tokens, which match no key
            // and are skipped.
            string[] tokens = cmdLine.Split(' ');
            return TryParse(tokens);
        }

        public static Dictionary<HybridGatewayCommandLineEnum, string> TryParse(string[] args)
        {
            // Fills the token table once, with each member's Description as a key; Dictionary.Add
            // would throw if two members shared a Description.
            if (_cmdLineTable == null)
            {
                _cmdLineTable = new Dictionary<string, HybridGatewayCommandLineEnum>();
                foreach (HybridGatewayCommandLineEnum item in Enum.GetValues(typeof(HybridGatewayCommandLineEnum)))
                {
                    _cmdLineTable.Add(item.GetString(), item);
                }
            }

            var results = new Dictionary<HybridGatewayCommandLineEnum, string>();
            for (int i = 0; i < args.Length; i++)
            {
                var argument = args[i];
                // Tokens that are neither a known switch nor a known value are skipped, so stray
                // words between switches are ignored.
                if (_cmdLineTable.ContainsKey(argument))
                {
                    string val = "";
                    var e = _cmdLineTable[argument];

                    switch (e)
                    {
                        case HybridGatewayCommandLineEnum.CmdKey_Visibility:
                            // ++i consumes the following token whatever it is, so that token is
                            // never examined as a switch. If it is not hide or show, the
                            // visibility entry is simply left out.
                            val = args.ElementAtOrDefault(++i);
                            if (val != null &&
                                (val == GetString(HybridGatewayCommandLineEnum.Arg_Hide)
                                || val == GetString(HybridGatewayCommandLineEnum.Arg_Show)))
                            {
                                // Dictionary.Add throws ArgumentException if the same switch
                                // appears twice in one command line.
                                results.Add(e, val);
                            }
                            break;
                        case HybridGatewayCommandLineEnum.CmdKey_Language:
                            // The value is taken unchecked, so "-language -close" gives the
                            // language "-close" and the close switch is never seen. A switch at
                            // the end with no following token gets null from ElementAtOrDefault
                            // and adds nothing.
                            val = args.ElementAtOrDefault(++i);
                            if (val == null) continue;
                            if (val != null)
                            {
                                results.Add(e, val);
                            }
                            break;
                        case HybridGatewayCommandLineEnum.CmdKey_Close:
                            // Close has no value and is recorded with an empty string, so its
                            // presence, not its value, carries the meaning.
                            results.Add(e, val);
                            break;
                        case HybridGatewayCommandLineEnum.CmdKey_AcctID:
                            val = args.ElementAtOrDefault(++i);
                            if (val == null) continue;
                            if (val != null)
                            {
                                results.Add(e, val);
                            }
                            break;
                        case HybridGatewayCommandLineEnum.CmdKey_AcctEmail:
                            val = args.ElementAtOrDefault(++i);
                            if (val == null) continue;
                            if (val != null)
                            {
                                results.Add(e, val);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // Worked example: "-visibility hide -acctID 42 -close" yields Visibility = "hide",
            // AcctID = "42" and Close = "".
            return results;
        }

        /// <summary>
        /// Get description of ENUM
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string GetString(this HybridGatewayCommandLineEnum val)
        {
            return GetDescriptionAttribute(val);
        }

        private static string GetDescriptionAttribute(Enum val)
        {
            // Reads the first DescriptionAttribute on the enum field named by the value; a member
            // without one yields an empty string.
            var attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            var desc = "";
            if (attributes.Length > 0)
            {
                desc = attributes[0].Description;
            }
            return desc;
        }
    }
}
