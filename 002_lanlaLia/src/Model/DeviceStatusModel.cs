/*
 * Maps one device's status record from JSON through Newtonsoft and renames the keys to C#
 * properties. The fields cover network identity, power, mute and source state, lifetime usage, OSD
 * lock, temperature and fan signals, and protocol flags. Every field is a string, so flags such as
 * device_pjlink and counters such as LifeTimeUsageTime stay raw text, and any parsing is left to
 * the caller.
 */
using Newtonsoft.Json;

namespace lanlaLia.Model
{
    public class DeviceStatusModel
    {
        [JsonProperty("device_ip")]
        public string IpAddress { get; set; }

        [JsonProperty("device_name")]
        public string DeviceName { get; set; }

        [JsonProperty("device_mac")]
        public string DeviceMac { get; set; }

        /// <summary>
        /// This key is PascalCase, unlike the snake_case device_ip beside it, and each attribute
        /// must keep its key's spelling for the field to map.
        /// </summary>
        [JsonProperty("DeviceConnected")]
        public string DeviceConnected { get; set; }

        [JsonProperty("power_onoff")]
        public string PowerOnOff { get; set; }

        [JsonProperty("mute")]
        public string Mute { get; set; }

        [JsonProperty("videomute")]
        public string VideoMute { get; set; }
        
        [JsonProperty("av_mute")]
        public string AVMute { get; set; }

        [JsonProperty("cur_source")]
        public string CurSource { get; set; }

        [JsonProperty("LifeTimeUsageTime")]
        public string LifeTimeUsageTime { get; set; }

        [JsonProperty("OSDSettingLockStatus")]
        public string OSDSettingLockStatus { get; set; }

        [JsonProperty("SystemtempSignal")]
        public string SystemtempSignal { get; set; }

        [JsonProperty("FanSignal")]
        public string FanSignal { get; set; }


        [JsonProperty("device_softwareversion")]
        public string SoftwareVersion { get; set; }

        [JsonProperty("device_mivatix")]
        public string IsMivatix { get; set; }

        [JsonProperty("device_pjlink")]
        public string IsPJLink { get; set; }

        [JsonProperty("device_jsonrpc")]
        public string IsJsonRPC { get; set; }

        [JsonProperty("device_regulatory")]
        public string RegulatoryName { get; set; }

        [JsonProperty("device_type")]
        public string DeviceType { get; set; }

        [JsonProperty("device_sn")]
        public string SerialNumber { get; set; }
    }
}
