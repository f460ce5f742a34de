/*
 * A text line with its creation time taken from DateTime.Now, fixed once constructed.
 */
namespace lanlaLia.Model
{
    public class TimestampLog
    {
        public readonly System.DateTime Ts = System.DateTime.Now;
        public string Str;
    }
}
