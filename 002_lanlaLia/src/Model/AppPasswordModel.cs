/*
 * Holds three encrypted strings, each starting empty rather than null.
 */
namespace lanlaLia.Model
{
    public class AppPasswordModel
    {
        public string PasswordEncrypt { set; get; } = "";
        public string HintEncrypt { set; get; } = "";
        public string LockEncrypt { set; get; } = "";
    }
}
