using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace lanlaLia.OldModel
{
    /// <summary>
    /// A 2.x device group, read from SavedLoanV3.bin (written as lanlaLia.Group; the save file
    /// binder maps the name here). AllItems holds Group and DeviceModel objects. The collections
    /// are typed by interface and every field is optional, so any list type a file holds loads.
    /// </summary>
    [Serializable]
    public class Group
    {
        public Group(string name, string memo)
        {
            Name = name;
            Memo = memo;
            AllItems = new List<object>();
            ScheduleList = new ObservableCollection<Schedule>();
            ScheduleEnableList = new List<bool>();
            errorList = new List<ErrorProjector>();
        }

        [field: OptionalField] public string Name { get; set; }
        [field: OptionalField] public string Memo { get; set; }
        [field: OptionalField] public IList<object> AllItems { get; set; }
        [field: OptionalField] public IList<Schedule> ScheduleList { get; set; }
        [field: OptionalField] public IList<bool> ScheduleEnableList { get; set; }
        [OptionalField] public IList<ErrorProjector> errorList;

        /// <summary>
        /// True when me is in this group or a group below it, and s is enabled in every group on
        /// the way (a group that does not list s passes it on).
        /// </summary>
        public bool FindAllGroupsContainsMe(object me, Schedule s)
        {
            int index = ScheduleList?.IndexOf(s) ?? -1;
            if (index >= 0 && ScheduleEnableList != null && index < ScheduleEnableList.Count && !ScheduleEnableList[index])
                return false;
            if (AllItems == null)
                return false;
            foreach (var item in AllItems)
            {
                if (item == me)
                    return true;
                if (item is Group group && group.FindAllGroupsContainsMe(me, s))
                    return true;
            }
            return false;
        }
    }
}
