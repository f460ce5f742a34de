/*
 * Records one clone log entry: identifiers and device details, an IsExport flag, log, start and
 * finish times, an OSDCloneResult and the creator.
 */
using System;

namespace lanlaLia.Model
{
    public class OSDLogModel
    {
        /// <summary>
        /// Every string except CreatorName starts empty, and every time starts at
        /// DateTime.MinValue, so an unset time reads as MinValue. Result starts as Unknown, and
        /// CreatorName stays null until it is set.
        /// </summary>
        public OSDLogModel()
        {
            LogID = "";
            DeviceName = "";
            IsExport = false;
            FileName = "";
            AliasName = "";
            ModelName = "";
            SystemVersion = "";
            LogTime = DateTime.MinValue;
            StartTime = DateTime.MinValue;
            FinishTime = DateTime.MinValue;
            Result = OSDCloneResult.Unknown;
        }

        #region ##### General #####

        public string LogID { set; get; }
        public string DeviceName { set; get; }
		public bool IsExport { set; get; }
        public string FileName { set; get; }
        public string AliasName { set; get; }
        public string ModelName { set; get; }
        public string SystemVersion { set; get; }

        #endregion

        #region ##### Time #####

        public DateTime LogTime { set; get; }
        public DateTime StartTime { set; get; }
        public DateTime FinishTime { set; get; }

        #endregion

        #region ##### Result #####

        public OSDCloneResult Result { set; get; }

        #endregion

        #region ##### Creator #####

        public string CreatorName { set; get; }

        #endregion
    }
}
