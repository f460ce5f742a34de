/*
 * Pairs a version string with a data object that carries one code string.
 */
namespace lanlaLia.OAM
{
    public class CodeData
    {
        public string code { get; set; }
    }

    public class CodeInfo
    {
        public CodeData data { get; set; }
        public string version { get; set; }
    }
}
