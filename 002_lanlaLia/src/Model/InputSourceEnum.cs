using System.ComponentModel;

namespace lanlaLia.Model
{
    /// <summary>
    /// Input sources; [Description] is the name shown and matched (InputSourceEnumerator.GetString),
    /// as in LanControlConstant's tables.
    /// </summary>
    public enum InputSourceEnum
    {
        Unknown,
        [Description("No Signal")]
        None,
        [Description("Home")]
        Home,
        [Description("HDMI 1")]
        HDMI1,
        [Description("HDMI 2")]
        HDMI2,
        [Description("HDMI 3")]
        HDMI3,
        [Description("HDMI 4")]
        HDMI4,
        [Description("HDMI Front")]
        HDMIFront,
        [Description("VGA/VGA 1")]
        VGA1,
        [Description("VGA 2")]
        VGA2,
        [Description("DVI")]
        DVI,
        [Description("DisplayPort")]
        DisplayPort,
        [Description("HDBaseT")]
        HDBaseT,
        [Description("BNC")]
        BNC,
        [Description("Component")]
        Component,
        [Description("Video")]
        Video,
        [Description("S-Video")]
        SVideo,
        [Description("Type-C/Type-C 1")]
        TypeC1,
        [Description("Type-C 2")]
        TypeC2,
        [Description("3G-SDI/3G-SDI 1")]
        ThreeGSDI1,
        [Description("3G-SDI 2")]
        ThreeGSDI2,
        [Description("OPS")]
        OPS,
        [Description("Wireless")]
        Wireless,
    }
}
