/*
 * Formats a DateTime as the culture's short date, followed by an optional time part whose
 * 12/24-hour style, seconds and milliseconds are chosen by flags.
 */
using System.Globalization;

namespace Mivatix.Utility.Model.Utility
{
    public class DateTimeCultureHelper
    {
        public static string GetLocalDateTimeFormat(CultureInfo ci, System.DateTime dt)
        {
            // Defaults: time shown in 24-hour form, with seconds and without milliseconds.
            return GetLocalDateTimeFormat(ci, dt, true, true, true, false);
         }


        /// <summary>
        /// Display as localized DateTime + Second. 
        /// </summary>
        /// <param name="ci"></param>
        /// <param name="dt"></param>
        /// <param name="hasTime"></param>
        /// <param name="isShowTwentyFour"></param>
        /// <param name="hasSec"></param>
        /// <param name="hasMillisecond"></param>
        /// <returns></returns>
        public static string GetLocalDateTimeFormat(CultureInfo ci, System.DateTime dt, bool hasTime, bool isShowTwentyFour,  bool hasSec, bool hasMillisecond)
        {
            string dateStr = dt.ToString(ci.DateTimeFormat.ShortDatePattern ?? "");

            if (hasTime)
            {
                // Worked example for 13:05:09: 24-hour with seconds gives " 13:05:09", and 12-hour
                // gives " 01:05:09 PM".
                string hourStr = isShowTwentyFour ? " HH" : " hh";
                string secondStr = hasSec ? (hasMillisecond ? ":ss.fff" : ":ss") : "";
                string minuteStr = ":mm" + secondStr;

                string tokenTime = hourStr + minuteStr;
                // The AM/PM designator comes from the invariant culture, so it is always AM or PM
                // whatever ci is.
                string tokenAmPm = isShowTwentyFour ? "" : (dt.ToString(" tt", CultureInfo.InvariantCulture));
                // The time part is formatted with the current thread culture rather than ci, so
                // the ':' placeholder becomes that culture's time separator.
                string timeStr = dt.ToString(tokenTime) + tokenAmPm;

                dateStr = dateStr + timeStr;
            }

            return dateStr;
        }
    }
}
