using System.ComponentModel;

namespace lanlaLia.Model
{
    /// <summary>
    /// Screen orientation of a device; [Description] is the text the device sends and takes
    /// (PortraitModeEnumExtensions.GetString). NULL is an orientation not (yet) read.
    /// </summary>
    public enum PortraitModeOrientations
    {
        None,
        [Description("NULL")]
        NULL,
        [Description("Horizontal")]
        Horizontal,
        [Description("Vertical")]
        Vertical,
    }
}
