/*
 * Records one schedule command sent to a device. It holds the schedule and its source, five
 * command slots, the device's name, IP and DeviceTypeEnum type, the command kind, raw text and
 * parameter, three outcome flags, send and response times, and the creator. The constructor sets
 * nothing, so strings start null, flags start false and times start at DateTime's default.
 */
using System;
using lanlaLia.Enums;
using lanlaLia.Interface;

namespace lanlaLia.Model
{
    public class ScheduleCommandHistoryModel
    {
        public ScheduleCommandHistoryModel()
        {

        }

        #region ##### General #####

        public string ScheduleName { set; get; }
        public string ComeFrom { set; get; }
        public string Command1 { set; get; }
        public string Command2 { set; get; }
        public string Command3 { set; get; }
        public string Command4 { set; get; }
        public string Command5 { set; get; }

        #endregion

        #region ##### Device #####

        public string DeviceName { set; get; }
        public string IP { set; get; }
        public DeviceTypeEnum.DeviceType DeviceType { set; get; }

        #endregion

        #region ##### Command #####

        public DeviceCommandKindEnum CommandKind { set; get; }
        public string RawCommand { set; get; }
        public string CommandParam { set; get; }

        #endregion

        #region ##### Result #####

        /// <summary>
        /// These are separate booleans rather than one state value, so more than one can be true at
        /// once.
        /// </summary>
        public bool IsSuccess { set; get; }
        public bool IsFail { set; get; }
        public bool IsTimeout { set; get; }

        #endregion

        #region ##### Time #####

        public DateTime SendTime { set; get; }
        public DateTime ResponseTime { set; get; }

        #endregion

        #region ##### Creator #####

        public string CreatorName { set; get; }

        #endregion
    }
}
