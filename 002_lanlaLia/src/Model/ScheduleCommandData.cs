/*
 * One command entry of a schedule: its index, type, parameter, and custom and OCHub flags, plus
 * the name and command text kept for history.
 */
using System;

namespace lanlaLia.Model
{
    [Serializable]
    public class ScheduleCommandData
    {
        public int CommandIndex { set; get; }
        public string CommandType { set; get; }
        public string CommandParameter { set; get; }
        public bool IsCustomCommand { set; get; }
        public bool IsOCHubRS232Command { set; get; } = false;

        #region For History Commands

        public string CommandName { set; get; }
        public string CommandStr { set; get; }

        #endregion
    }
}
