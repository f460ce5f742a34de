/*
 * A named tag that carries its own schedules. Every new instance gets a fresh GUID and the local
 * creation time, and Clone copies the lists but keeps the ID.
 */
using System;
using System.Collections.Generic;

namespace lanlaLia.Model
{
    [Serializable]
    public class GroupTagModel
    {
        public GroupTagModel()
        {
            ID = Guid.NewGuid().ToString();
            Name = "";
            Memo = "";
            CreateTime = DateTime.Now;
            ScheduleList = new List<ScheduleModel>();
            ScheduleEnableList = new List<bool>();
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string Memo { get; set; }
        public DateTime CreateTime { get; set; }
        public List<ScheduleModel> ScheduleList { get; set; }
        public List<bool> ScheduleEnableList { get; set; }

        /// <summary>
        /// The clone keeps the same ID, so it still identifies the same tag. Its two lists are new,
        /// but the ScheduleModel objects inside them are shared with the original.
        /// </summary>
        public GroupTagModel Clone()
        {
            GroupTagModel model = this.MemberwiseClone() as GroupTagModel;
            model.ScheduleList = new List<ScheduleModel>(ScheduleList);
            model.ScheduleEnableList = new List<bool>(ScheduleEnableList);
            return model;
        }

        public override string ToString()
        {
            return "Name: " + this.Name + ", Memo: " + this.Memo;
        }
    }
}
