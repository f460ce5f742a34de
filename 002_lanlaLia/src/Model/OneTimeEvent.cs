/*
 * An event at a given date, hour and minute, marked by the constant Type 0.
 */
using lanlaLia.Tool;
using System;

namespace lanlaLia.Model
{
    [Serializable]
    public class OneTimeEvent
    {
        public const int Type = 0;
        public int Hours;
        public int Minutes;
        public DateTime Date;
    }
}
