/*
 * Builds log entries for three calibration data kinds, each tagged with one of three command type
 * names. Each CreateLog overload makes a new GUID, writes it to both the data's LogID and the log,
 * and copies the data's ID, device, name and times. It takes the creator from the account
 * manager's current account. The data object is therefore changed by the call, which links it to
 * its log.
 */
using System;
using lanlaLia.Tool;

namespace lanlaLia.Model
{
    public class SmartCalibrationLogModel
    {
        public const string CommandTypeName_AF = "ActiveFocus";
        public const string CommandTypeName_ACU = "ActiveColorUniformity";
        public const string CommandTypeName_CA = "CameraAutoTune";

        public string LogID { set; get; }
        public string DataID { set; get; }
        public string DeviceID { set; get; }
        public string CommandType { set; get; }
        public string DeviceName { set; get; }
        public DateTime StartTime { set; get; }
		public DateTime EndTime { set; get; }
        public string CreatorName { set; get; }
        #region Create Log Function.

		public static SmartCalibrationLogModel CreateLog(ActiveFocusDataModel data)
		{
			var logOP = new SmartCalibrationLogModel();
			data.LogID = logOP.LogID = System.Guid.NewGuid().ToString();
			logOP.DataID = data.ID;
			logOP.DeviceID = data.DeviceID;
			logOP.CommandType = CommandTypeName_AF;
			logOP.DeviceName = data.DeviceName;
			logOP.StartTime = data.StartTime;
			logOP.EndTime = data.EndTime;
            // Throws if CurrentAccount is null, since Username is read directly.
            logOP.CreatorName = AccountManager.Instance.CurrentAccount.Username;
            return logOP;
        }

		public static SmartCalibrationLogModel CreateLog(ACUDataModel data)
		{
			var logOP = new SmartCalibrationLogModel();
			data.LogID = logOP.LogID = System.Guid.NewGuid().ToString();
			logOP.DataID = data.ID;
			logOP.DeviceID = data.DeviceID;
			logOP.CommandType = CommandTypeName_ACU;
			logOP.DeviceName = data.DeviceName;
			logOP.StartTime = data.StartTime;
			logOP.EndTime = data.EndTime;
            logOP.CreatorName = AccountManager.Instance.CurrentAccount.Username;
            return logOP;
        }

		public static SmartCalibrationLogModel CreateLog(CameraAutoTuneDataModel data)
		{
			var logOP = new SmartCalibrationLogModel();
			data.LogID = logOP.LogID = System.Guid.NewGuid().ToString();
			logOP.DataID = data.ID;
			logOP.DeviceID = data.DeviceID;
			logOP.CommandType = CommandTypeName_CA;
			logOP.DeviceName = data.DeviceName;
			logOP.StartTime = data.StartTime;
			logOP.EndTime = data.EndTime;
            logOP.CreatorName = AccountManager.Instance.CurrentAccount.Username;
            return logOP;
        }

		#endregion

		/// <summary>
		/// Produces start time, device ID and type, for example "&lt;StartTime&gt; dev1
		/// Type:ActiveFocus".
		/// </summary>
		public override string ToString()
		{
			var rtnStr = $"{StartTime} {DeviceID} Type:{CommandType}";
			return rtnStr;
		}
	}
}
