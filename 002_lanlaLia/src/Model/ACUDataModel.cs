/*
 * Holds one ACU run on a device: which device, the point selected on it, start and end times,
 * outcome flags and the result code. Create gives a run a fresh GUID and the local start time, and
 * later code fills in EndTime, the flags and ResultCode. Setting ResultCode also recomputes Status
 * through TryParseACUStatus, so the two stay in step unless Status is assigned directly. ToString
 * gives a one-line log entry.
 */
using System;
using lanlaLia.ViewModel;

namespace lanlaLia.Model
{
    public class ACUDataModel
    {
        private string _resultCode;

        public string ID { get; set; }
        public string LogID { get; set; }
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int SelectPoint_X { get; set; }
        public int SelectPoint_Y { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsError { get; set; }
        /// <summary>
        /// Only this setter derives Status. For example, setting "7" stores the text and sets
        /// Status to (ACUStatusEnums)7, while "abc" or null sets Unknown.
        /// </summary>
        public string ResultCode { get => _resultCode; set { _resultCode = value;Status = TryParseACUStatus(value); } }

        public DeviceVM.ACUStatusEnums Status { get; set; }

        public ACUDataModel()
        {
            ID = string.Empty;
            LogID = string.Empty;
            DeviceID = string.Empty;
            DeviceName = string.Empty;
            StartTime = DateTime.MinValue;
            EndTime = DateTime.MinValue;
            SelectPoint_X = 0;
            SelectPoint_Y = 0;
            IsSuccess = false;
            IsError = false;
            // Going through the setter here also gives Status its starting value, Unknown, because
            // int.TryParse fails on text with no digits.
            ResultCode = string.Empty;
        }

        public static ACUDataModel Create(string deviceID, string deviceName, int selX, int selY)
        {
            ACUDataModel model = new ACUDataModel();
            model.ID = Guid.NewGuid().ToString();
            model.StartTime = DateTime.Now;
            model.ResultCode = "";
            model.DeviceID = deviceID;
            model.DeviceName = deviceName;
            model.SelectPoint_X = selX;
            model.SelectPoint_Y = selY;

            return model;
        }

        public override string ToString()
        {
            string log = $"{StartTime} {DeviceID} X:{SelectPoint_X},Y:{SelectPoint_Y},Result:{ResultCode}";

            return log;
        }

        public DeviceVM.ACUStatusEnums TryParseACUStatus(string status)
        {
            int code = -1;

            // int.TryParse accepts surrounding whitespace and a sign, so " 12 " gives 12.
            // Non-numeric text, null and numbers beyond int range go to the else branch.
            if(int.TryParse(status, out code))
            {
                //NEC 除錯公式是以十進位來處理，所以如果 Error code 大於 21會做為 Uknown 錯誤來處理
                if (code > 21 || code < -1)
                {
                    return DeviceVM.ACUStatusEnums.Unknown;
                }
                else
                {
                    // Codes from -1 to 21 are cast straight to the enum, so "21" gives
                    // (ACUStatusEnums)21 while "22" gives Unknown.
                    var result = (DeviceVM.ACUStatusEnums)code;
                    return result;
                }
                
            }
            else
            {
                return DeviceVM.ACUStatusEnums.Unknown;
            }
        }
    }
}
