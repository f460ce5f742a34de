/*
 * A named group in a tree of groups. ParentGroup links upward, DeviceList holds devices, and
 * AllItems is an untyped list that can hold any mix of objects. Schedules are kept as two lists,
 * as on devices and group tags.
 */
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;

namespace lanlaLia.Model
{
    [Serializable]
    public class GroupModel
    {
        /// <summary>
        /// ParentGroup is not set here and stays null until it is assigned.
        /// </summary>
        public GroupModel(string name, string memo)
        {
            this.Name = name;
            this.Memo = memo;
            AllItems = new List<Object>();
            DeviceList = new List<DeviceModel>();
            ErrorList = new List<ErrorProjector>();
            ScheduleList = new List<ScheduleModel>();
            ScheduleEnableList = new List<bool>();
        }



        public string Name { get; set; }
        public string Memo { get; set; }

        public List<Object> AllItems { get; set; }
        public List<DeviceModel> DeviceList { get; set; }
        public List<ErrorProjector> ErrorList { get; set; }
        public List<ScheduleModel> ScheduleList { get; set; }
        public List<bool> ScheduleEnableList { get; set; }
        public GroupModel ParentGroup { get; set; }

        public override string ToString()
        {
            // The count comes from AllItems, not DeviceList, so three items give "Name:Lab, Memo:,
            // Count:3".
            string log = $"Name:{Name}, Memo:{Memo}, Count:{AllItems.Count}";
            return log;
        }
    }
}
