/*
 * Central date formats and formatting helpers. The pattern properties are labelled UTC, but the
 * ToString methods format whatever DateTime they receive. Only GetUtcNow and GetStrUtcNow read the
 * UTC clock.
 */
using System;

namespace Mivatix.Utility.Model.Utility
{
    public class DateTimeHelper
    {
        /// <summary>
        /// UTC, yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static string StandardFormat => "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// UTC, yyyyMMdd_HHmmss
        /// </summary>
        public static string ShortFormat => "yyyyMMdd_HHmmss";

        /// <summary>
        /// UTC, yyyyMMddHHmmssfff, fff: milisecond
        /// </summary>
        public static string FullFormat => "yyyyMMddHHmmssfff";

        public static DateTime GetUtcNow()
        {
            return DateTime.UtcNow;
        }

        public static string GetStrUtcNow()
        {
            return ToString(DateTime.UtcNow);
        }

        public static string ToString(DateTime dt)
        {
            return dt.ToString(StandardFormat);
        }

        /// <summary>
        /// Returns defaultStr unchanged when dt is null; otherwise formats with the standard
        /// pattern.
        /// </summary>
        public static string ToString(DateTime? dt, string defaultStr)
        {
            if (dt == null)
            {
                return defaultStr;
            }

            return ToString((DateTime)dt);
        }

        public static string ToStringShort(DateTime dt)
        {
            return dt.ToString(ShortFormat);
        }

        /// <summary>
        /// Seventeen digits with no separators; for example, a time of 13:05:09.042 ends the string
        /// with 130509042.
        /// </summary>
        public static string ToStringFull(DateTime dt)
        {
            return dt.ToString(FullFormat);
        }
    }
}
