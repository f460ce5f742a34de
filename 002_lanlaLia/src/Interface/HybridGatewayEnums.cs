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
    /// the key, named like the matching field of the device status lanlaLia reports
    /// (DeviceStatusModel).
    /// </summary>
    public enum HybridGatewayExecCmdEnum
    {
        [Description("power_onoff")]
        Power,
        [Description("cur_source")]
        InputSource,
        [Description("mute")]
        Mute,
        [Description("av_mute")]
        AVMute,
        [Description("videomute")]
        VideoMute,
        [Description("wol")]
        WOL,
        [Description("broadcast")]
        Broadcast,
        [Description("custom_send")]
        CustomSend,
        [Description("delete_device")]
        DeleteDevice,
    }
}
