using System;

namespace lanlaLia.UIClass
{
    /// <summary>
    /// The schedule views format dates as DateTime extensions; these hand on to CulturesHelper
    /// with the schedule's format (no seconds).
    /// </summary>
    public static class DateTimeFormatExtensions
    {
        public static string GetLocalDateTimeFormat(this DateTime dt, bool longTimeFormat = true, bool isTwentyFour = true)
        {
            return CulturesHelper.GetLocalDateTimeFormat(dt, longTimeFormat, isTwentyFour, false, false);
        }

        public static string GetLocalTimeFormat(this DateTime dt, bool isTwentyFour = true)
        {
            return CulturesHelper.GetLocalTimeFormat(dt, isTwentyFour, false, false);
        }
    }
}
