/*
 * An event time in hours and minutes, marked by the constant Type 2.
 */
using lanlaLia.Tool;
using System;

namespace lanlaLia.Model
{
    [Serializable]
    public class EveryDayEvent
    {
        public const int Type = 2;
        public int Hours;
        public int Minutes;
    }
}
