/*
 * Describes a schedule: its id, enabled state and title, the group tag or device it comes from, an
 * event object, five command slots with images, a command list and timing options. Comefrom is not
 * written to JSON. ComefromID is the value kept in its place, and it is derived each time it is
 * read.
 */
using Newtonsoft.Json;
using lanlaLia.Tool;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace lanlaLia.Model
{
    [Serializable]
    public class ScheduleModel
    {
        public int ref_id { set; get; }
        public bool Enable { set; get; }
        public string Title { set; get; }
        
        [Newtonsoft.Json.JsonIgnore]
        public object Comefrom { set; get; }

        /// <summary>
        /// TypeList: [GroupTag/Device]
        /// </summary>
        public string ComefromID
        {
            get
            {
                // Types are compared exactly, so a subclass of either model gives null, as does a
                // null Comefrom. A GroupTagModel gives its ID and a DeviceModel gives its
                // IpAddress.
                if (Comefrom is object)
                {
                    if (Comefrom.GetType() == typeof(GroupTagModel))
                    {
                        var tmp = Comefrom as GroupTagModel;
                        return tmp.ID;
                    }
                    else if (Comefrom.GetType() == typeof(DeviceModel))
                    {
                        var tmp = Comefrom as DeviceModel;
                        return tmp.IpAddress;
                    }
                }
                return null;
            }
        }
        public string CheckedTime { set; get; }

        #region Schedule Event

        public object ScheduledEvent { set; get; }

        #endregion

        public string Command1 { set; get; }
        public string CommandImage1 { set; get; }
        public string Command2 { set; get; }
		public string CommandImage2 { set; get; }
		public string Command3 { set; get; }
		public string CommandImage3 { set; get; }
		public string Command4 { set; get; }
		public string CommandImage4 { set; get; }
		public string Command5 { set; get; }
        public string CommandImage5 { set; get; }
        public bool CustomCommand { set; get; }

        public int CommandInterval { set; get; }
        public bool IsShowTwentyFourFormat { set; get; }
        public bool IsRepeat { set; get; }
        public TimeSpan FinishTime { set; get; }
        public DateTime CreateTime { set; get; }
        /// <summary>
        /// No constructor sets this, so it is null until it is assigned.
        /// </summary>
        public List<ScheduleCommandData> CommandList { set; get; }
        public bool IsOCHubRS232Command { set; get; } = false;
    }
}
