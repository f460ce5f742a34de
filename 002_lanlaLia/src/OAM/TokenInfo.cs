/*
 * Wraps a single token string in a data object alongside a version string.
 */
namespace lanlaLia.OAM
{
    public class TokenData
    {
        public string token { get; set; }
    }

    public class TokenInfo
    {
        public TokenData data { get; set; }
        public string version { get; set; }
    }
}
