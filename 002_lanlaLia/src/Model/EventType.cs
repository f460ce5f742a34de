namespace lanlaLia.Model
{
    /// <summary>
    /// Kinds of schedule, in the order the schedule dialogs list them (DateSetting index).
    /// </summary>
    public enum EventType
    {
        OneTime = 0,
        EveryDay = 1,
        Weekly = 2,
    }
}
