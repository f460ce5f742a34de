namespace lanlaLia.Interface
{
    /// <summary>
    /// A favourite command slot; Empty is an unused slot.
    /// </summary>
    public enum FavoriteEnum
    {
        Empty,
        PowerON,
        PowerOFF,
        WOL,
        InputSource,
        AVMuteON,
        AVMuteOFF,
        MuteON,
        MuteOFF,
    }
}
