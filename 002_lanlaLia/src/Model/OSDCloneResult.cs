namespace lanlaLia.Model
{
    /// <summary>
    /// State or result of an OSD clone export or import.
    /// </summary>
    public enum OSDCloneResult
    {
        Unknown,
        Success,
        Fail,
        Exporting,
        Importing,
    }
}
