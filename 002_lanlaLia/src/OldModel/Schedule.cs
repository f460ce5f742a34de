using System;
using System.Runtime.Serialization;

namespace lanlaLia.OldModel
{
    /// <summary>
    /// A 2.x schedule (written as lanlaLia.Schedule). ComeFrom is the Group or DeviceModel that
    /// owns it; ScheduledEvent is a OneTimeEvent, WeeklyEvent or EveryDayEvent.
    /// </summary>
    [Serializable]
    public class Schedule
    {
        [field: OptionalField] public int ref_id { get; set; }
        [field: OptionalField] public object ComeFrom { get; set; }
        [field: OptionalField] public bool Enable { get; set; }
        [field: OptionalField] public string Command1 { get; set; }
        [field: OptionalField] public string Command2 { get; set; }
        [field: OptionalField] public string Command3 { get; set; }
        [field: OptionalField] public string CommandImage1 { get; set; }
        [field: OptionalField] public string CommandImage2 { get; set; }
        [field: OptionalField] public string CommandImage3 { get; set; }
        [field: OptionalField] public int CommandInterval { get; set; }
        [field: OptionalField] public bool CustomCommand { get; set; }
        [field: OptionalField] public object ScheduledEvent { get; set; }
        [field: OptionalField] public string CheckedTime { get; set; }
    }

    /// <summary>
    /// 2.x lanlaLia.OneTimeEvent: once, on Date at Hours:Minutes.
    /// </summary>
    [Serializable]
    public class OneTimeEvent
    {
        [OptionalField] public int Hours;
        [OptionalField] public int Minutes;
        [OptionalField] public DateTime Date;
    }

    /// <summary>
    /// 2.x lanlaLia.WeeklyEvent: Days[0] is Sunday to Days[6] Saturday.
    /// </summary>
    [Serializable]
    public class WeeklyEvent
    {
        [OptionalField] public int Hours;
        [OptionalField] public int Minutes;
        [OptionalField] public bool[] Days = new bool[7];
    }

    /// <summary>
    /// 2.x lanlaLia.EveryDayEvent.
    /// </summary>
    [Serializable]
    public class EveryDayEvent
    {
        [OptionalField] public int Hours;
        [OptionalField] public int Minutes;
    }
}
