/*
 * Formats a TimeSpan as hours, minutes and seconds, so 1:05:09 becomes "1h 5m 9s"; days are not
 * shown.
 */
using System;

namespace Mivatix.Utility.Model.Utility
{
    public class TimeSpanHelper
    {
        public static string ToString(TimeSpan ts)
        {
            return ts.ToString(@"h'h 'm'm 's's'");
        }
    }
}
