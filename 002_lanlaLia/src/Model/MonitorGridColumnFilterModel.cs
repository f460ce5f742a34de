/*
 * Records, with one bool per column, which optional columns the monitor grid shows. The class is
 * marked [Serializable].
 */
using System;

namespace lanlaLia.Model
{
    [Serializable]
    public class MonitorGridColumnFilterModel
    {
        public bool IsGroupNameChecked { get; set; }
        public bool IsIpAddressChecked { get; set; }
        public bool IsMacAddressChecked { get; set; }
        public bool IsLampRuntimeChecked { get; set; }
        public bool IsMuteChecked { get; set; }
        public bool IsTemperatureChecked { get; set; }
        public bool IsInputSourceChecked { get; set; }
        public bool IsFanStatusChecked { get; set; }
        public bool IsMapDataChecked { get; set; }
        public bool IsNoteChecked { get; set; }
        public bool IsSerialNumberChecked { get; set; }
        public bool IsSystemVersionChecked { get; set; }
        public bool IsHybridGatewayChecked { get; set; }

        /// <summary>
        /// Every field is a bool, so the memberwise copy is fully independent of the original.
        /// </summary>
        public MonitorGridColumnFilterModel Clone()
        {
            var model = this.MemberwiseClone() as MonitorGridColumnFilterModel;
            return model;
        }
    }


}
