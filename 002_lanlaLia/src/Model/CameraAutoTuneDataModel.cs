/*
 * Records one camera auto-tune run on a device: the threshold used, start and end times, outcome
 * flags and result text. Create gives a run a new GUID and the local start time, and ToString
 * gives a one-line log entry. ResultCode here is plain text, and no status is parsed from it.
 */
using System;

namespace lanlaLia.Model
{
    public class CameraAutoTuneDataModel
    {
        public string ID { get; set; }
        public string LogID { get; set; }
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int Threshold { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsError { get; set; }
        public string ResultCode { get; set; }

        public CameraAutoTuneDataModel()
        {
            ID = string.Empty;
            LogID = string.Empty;
            DeviceID = string.Empty;
            DeviceName = string.Empty;
            StartTime = DateTime.MinValue;
            EndTime = DateTime.MinValue;
            // A model built by this constructor alone starts at threshold 200. Create then
            // overwrites that with the caller's value.
            Threshold = 200;
            IsSuccess = false;
            IsError = false;
            ResultCode = string.Empty;
        }

        public static CameraAutoTuneDataModel Create(string deviceID, string deviceName, int threshold)
        {
            CameraAutoTuneDataModel model = new CameraAutoTuneDataModel();
            model.ID = Guid.NewGuid().ToString();
            model.StartTime = DateTime.Now;
            model.ResultCode = "";
            model.DeviceID = deviceID;
            model.DeviceName = deviceName;
            model.Threshold = threshold;
            
            return model;
        }

        public override string ToString()
        {
            // StartTime prints in the current culture's default format, for example "... dev1
            // Threshold:200,Result:" when no result has been set yet.
            string log = $"{StartTime} {DeviceID} Threshold:{Threshold},Result:{ResultCode}";

            return log;
        }
    }
}
