/*
 * An event time in hours and minutes with seven day flags, marked by the constant Type 1.
 */
using lanlaLia.Tool;
using System;

namespace lanlaLia.Model
{
    [Serializable]
    public class WeeklyEvent
    {
        public const int Type = 1;
        public int Hours;
        public int Minutes;
        public bool[] Days = new bool[7];
    }
}
