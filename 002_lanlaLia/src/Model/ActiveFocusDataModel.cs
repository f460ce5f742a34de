/*
 * Records one ActiveFocus event on a device: its times, its status and a Base64 screenshot from
 * before and after the event. Create fills only the identity and start fields, and the caller sets
 * the rest later.
 */
using lanlaLia.ViewModel;
using System;

namespace lanlaLia.Model
{
    public class ActiveFocusDataModel
    {
        /// <summary>
        /// 此筆紀錄的ID
        /// </summary>
        public string ID { get; set; }
        public string LogID { get; set; }
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DeviceVM.ActiveFocusStatusEnums Status { get; set; }
        /// <summary>
        /// 世界被New墜的時候的影像(螢幕截圖)
        /// </summary>
        public string Base64Pic_Before { get; set; }
        /// <summary>
        /// 世界被New墜之後的影像(螢幕截圖)
        /// </summary>
        public string Base64Pic_After { get; set; }

        public static ActiveFocusDataModel Create(string deviceID, string deviceName)
        {
            // Each call gets a fresh GUID string as ID and a StartTime from local DateTime.Now.
            // EndTime keeps default(DateTime) until it is set.
            ActiveFocusDataModel newData = new ActiveFocusDataModel() { ID = Guid.NewGuid().ToString(), StartTime = DateTime.Now, DeviceID = deviceID, DeviceName = deviceName };//Guid是新生成的uuid
            return newData;
        }
    }
}
