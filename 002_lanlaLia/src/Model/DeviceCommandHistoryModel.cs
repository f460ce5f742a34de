/*
 * Records one command sent to a device: name, batch, IP, device type, command type and kind, raw
 * command and parameter, outcome flags, timestamps and creator.
 */
using lanlaLia.Interface;
using System;
using System.Windows.Controls;
using lanlaLia.Enums;

namespace lanlaLia.Model
{
    public class DeviceCommandHistoryModel
    {
        /// <summary>
        /// Nothing is set here, so strings start null, enums start at their zero value and both
        /// times start at DateTime.MinValue, the DateTime default.
        /// </summary>
        public DeviceCommandHistoryModel()
        {
        }

        public string DeviceName { get; set; }
        public string BatchName { get; set; }
        public string IP { get; set; }
        public DeviceTypeEnum.DeviceType DeviceType { get; set; }
        public DeviceCommandTypeEnum CommandType { get; set; }
        public DeviceCommandKindEnum CommandKind { get; set; }
        public string RawCommand { get; set; }
        public string CommandParam { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsFail { get; set; }
        public bool IsTimeout { get; set; }
        public DateTime SendTime { get; set; }
        public DateTime ResponseTime { get; set; }

        public string CreatorName { get; set; }

        private void Init()
        {
            
        }

    }
}
