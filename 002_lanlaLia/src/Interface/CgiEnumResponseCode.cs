namespace lanlaLia.Interface
{
    public enum CgiEnumResponseCode
    {
        Unknown,
        Success,
        Timeout,
        HttpError,
    }
}
