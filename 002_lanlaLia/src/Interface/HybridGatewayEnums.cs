using System.ComponentModel;

namespace lanlaLia.Interface
{
    public enum HybridGatewayConnectEnum
    {
        Unknown,
        Success,
        PasswordError,
        Timeout,
    }

    /// <summary>
    /// Commands of the gateway's exec JSON ({"&lt;command&gt;": "&lt;setting&gt;"}); [Description] is
    /// the key.
    /// </summary>
    public enum HybridGatewayExecCmdEnum
    {
        [Description("Power")]
        Power,
        [Description("InputSource")]
        InputSource,
        [Description("Mute")]
        Mute,
        [Description("AVMute")]
        AVMute,
        [Description("VideoMute")]
        VideoMute,
        [Description("WOL")]
        WOL,
        [Description("Broadcast")]
        Broadcast,
        [Description("CustomSend")]
        CustomSend,
        [Description("DeleteDevice")]
        DeleteDevice,
    }
}
