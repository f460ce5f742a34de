/*
 * Names the command-line keys and values used when starting Hybrid Gateway; each member's
 * Description attribute holds the literal text, such as -visibility followed by hide or show.
 */
using System.ComponentModel;

namespace Mivatix.Utility.Model;

/// <summary>
/// 啟動Hybrid Gateway時，用以提供指令行參數
/// </summary>
public enum HybridGatewayCommandLineEnum
{
    [Description("-visibility")]
    CmdKey_Visibility,
    [Description("hide")]
    Arg_Hide,
    [Description("show")]
    Arg_Show,
    [Description("-lang")]
    CmdKey_Language,
    [Description("-close")]
    CmdKey_Close,
    [Description("-acct_id")]
    CmdKey_AcctID,
    [Description("-acct_email")]
    CmdKey_AcctEmail,
}
