namespace lanlaLia.Interface
{
    /// <summary>
    /// The history logs the history view can show.
    /// </summary>
    public enum HistoryTypeEnum
    {
        Broadcast,
        Control,
        Message,
        OSDClone,
        OSDLock,
        SmartCalibration,
        Vioso,
    }
}
