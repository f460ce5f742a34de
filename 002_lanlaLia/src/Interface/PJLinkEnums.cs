using System.ComponentModel;

namespace lanlaLia.Interface
{
    // ------------------ PJLink enums ------------------ //
    // Each [Description] is the text sent on the wire (PJLinkEnumExtensions.GetString).

    public enum PJLinkEnumHeaderClass
    {
        None,
        [Description("%1")]
        Class1,
        [Description("%2")]
        Class2,
    }

    public enum PJLinkEnumCommandBody
    {
        None,
        Unknown,
        [Description("POWR")]
        Power,
        [Description("INPT")]
        InputSwitch,
        [Description("AVMT")]
        Mute,
        [Description("ERST")]
        ErrorStatus,
        [Description("LAMP")]
        LampLightingHour,
        [Description("INST")]
        InputTogglingList,
        [Description("NAME")]
        DeviceName,
        [Description("INF1")]
        ManufactureName,
        [Description("INF2")]
        ProductName,
        [Description("INFO")]
        OtherInformation,
        [Description("CLSS")]
        ClassInformation,
        [Description("SNUM")]
        SerialNumber,
        [Description("SVER")]
        SoftwareVersion,
        [Description("INNM")]
        InputTerminalName,
        [Description("IRES")]
        InputResolution,
        [Description("RRES")]
        RecommendResolution,
        [Description("FILT")]
        FilterUsageTime,
        [Description("RLMP")]
        LampReplacementModelNumber,
        [Description("RFIL")]
        FilterReplacementModelNumber,
        [Description("SVOL")]
        SpeakerVolume,
        [Description("MVOL")]
        MicrophoneVolume,
        [Description("FREZ")]
        Freeze,
        [Description("SRCH")]
        Search,
        [Description("ACKN")]
        SearchRsponse,
    }

    public enum PJLinkEnumSeparator
    {
        None,
        [Description("")]
        Empty,
        [Description(" ")]
        Space,
        [Description("=")]
        Equal,
        [Description("?")]
        QuestionMark,
    }

    public enum PJLinkEnumResponseCode
    {
        Unknown,
        [Description("OK")]
        Success,
        [Description("ERRA")]
        PasswordError,
        Timeout,
        [Description("ERR1")]
        UndefinedCommand,
        [Description("ERR2")]
        OutOfParameter,
        [Description("ERR3")]
        UnavailableTime,
        [Description("ERR4")]
        ProjectorFailure,
    }

    public enum PJLinkEnumConnectionCode
    {
        Unknown,
        Success,
        PasswordError,
        Timeout,
    }

    /// <summary>
    /// Turns PJLink wire text back into the enums, by their Description text.
    /// </summary>
    public static class PJLinkEnumParser
    {
        public static PJLinkEnumHeaderClass ParseHeaderClass(string text)
        {
            return Parse(text, PJLinkEnumHeaderClass.None);
        }

        /// <summary>
        /// A body that is not a PJLink command gives None.
        /// </summary>
        public static PJLinkEnumCommandBody ParseCommandBody(string text)
        {
            return Parse(text, PJLinkEnumCommandBody.None);
        }

        public static PJLinkEnumSeparator ParseSeparator(string text)
        {
            return Parse(text, PJLinkEnumSeparator.None);
        }

        /// <summary>
        /// Reads the parameter of a reply: ERR1-4 and ERRA give their codes, any other value
        /// (OK, a power state, a name...) is a success.
        /// </summary>
        public static PJLinkEnumResponseCode ParseResponseCode(string parameter)
        {
            if (parameter == null)
                return PJLinkEnumResponseCode.Unknown;
            foreach (PJLinkEnumResponseCode code in System.Enum.GetValues(typeof(PJLinkEnumResponseCode)))
            {
                var text = GetWireText(code);
                if (text.StartsWith("ERR") && parameter.Trim().ToUpper() == text)
                    return code;
            }
            return PJLinkEnumResponseCode.Success;
        }

        private static T Parse<T>(string text, T none) where T : struct
        {
            if (text == null)
                return none;
            foreach (T value in System.Enum.GetValues(typeof(T)))
            {
                if (!value.Equals(none) && string.Equals(GetWireText((System.Enum)(object)value), text, System.StringComparison.OrdinalIgnoreCase))
                    return value;
            }
            return none;
        }

        private static string GetWireText(System.Enum value)
        {
            var attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : "";
        }
    }
}
