/*
 * Stored description of one managed device: identity and network details, the PJLink and JSON-RPC
 * password strings, group tags, schedules, MAC addresses and a map-placement flag. The constructor
 * creates every list, so a fresh model has no null collections until a caller replaces them. It
 * also marks RS232_Port as unset. The class carries markers for both .NET serialization and
 * Newtonsoft JSON.
 */
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using lanlaLia.Interface;
using Newtonsoft.Json;

namespace lanlaLia.Model
{
    [Serializable]
    public class DeviceModel
    {
        public DeviceModel()
        {
            ScheduleList = new List<ScheduleModel>();
            ScheduleEnableList = new List<bool>();
            MacAddressList = new List<string>();
            GroupTagList = new List<GroupTagModel>();
            // RS232_Port starts at Int32.MinValue rather than the default 0, so code that checks
            // for a configured port must compare against that value.
            RS232_Port = Int32.MinValue;
        }

        public string Name { get; set; }
        public string Memo { get; set; }
        public string IpAddress { get; set; }
        public string Brand { get; set; }
        public string RegulatoryModelName { get; set; }
        public string SerialNumber { get; set; }
        public string SystemVersion { get; set; }

        /// <summary>
        /// ParentGroup is excluded from JSON, so writing a device does not also write its parent
        /// group, whose DeviceList holds DeviceModel objects.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public GroupModel ParentGroup { get; set; }

        public List<GroupTagModel> GroupTagList { get; set; }
        public DeviceTypeEnum.DeviceType DeviceType { get; set; }
        public int RS232_Port { get; set; }
        public bool IsChecked { get; set; }
        public bool IsCrestron { get; set; }
        public string PJLinkEncryptPassword { get; set; }
        public string JsonRpcEncryptPassword { get; set; }

        public bool IsUnlocatedOnMap { get; set; }

        public List<string> MacAddressList { get; set; }
        public List<ScheduleModel> ScheduleList { get; set; }
        public List<bool> ScheduleEnableList { get; set; }

        public bool IsOCHubLinkageControl { get; set; }
    }
}
