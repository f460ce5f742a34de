namespace lanlaLia.Enums
{
    /// <summary>
    /// Kind of a device command history entry: a control command or a broadcast message.
    /// </summary>
    public enum DeviceCommandTypeEnum
    {
        Control,
        Message,
    }

    /// <summary>
    /// The command a device history entry records. The upper-case mute names are other names of
    /// the same commands.
    /// </summary>
    public enum DeviceCommandKindEnum
    {
        Unknown,
        PowerON,
        PowerOFF,
        WOL,
        InputSource,
        AVMuteON,
        AVMuteOFF,
        MuteON,
        MuteOFF,
        SendBroadcast,
        StopBroadcast,
        #region VIOSO
        VIOSO_ChangeVolume,
        VIOSO_MuteON,
        VIOSO_MuteOFF,
        VIOSO_Next,
        VIOSO_Previous,
        VIOSO_Pause,
        VIOSO_Play,
        VIOSO_Stop,
        VIOSO_PowerOFF,
        VIOSO_Recalibrate,
        VIOSO_StopRecalibrate,
        VIOSO_Restart,
        VIOSO_ShowModeON,
        VIOSO_ShowModeOFF,
        #endregion
        AVMUTE_ON = AVMuteON,
        AVMUTE_OFF = AVMuteOFF,
        MUTE_ON = MuteON,
        MUTE_OFF = MuteOFF,
    }
}
