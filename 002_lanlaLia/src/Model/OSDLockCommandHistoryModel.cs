/*
 * Records one command with a lock flag sent to a device: the target, the raw command and
 * parameter, outcome flags, send and response times, and the creator. The three outcome flags are
 * separate booleans, all cleared by the constructor, so setting one does not clear the others.
 */
using System;

namespace lanlaLia.Model
{
    public class OSDLockCommandHistoryModel
    {
        public OSDLockCommandHistoryModel()
        {
            IsSuccess = IsFail = IsTimeout = false;
        }

        #region ##### General #####

        public string DeviceName { set; get; }
        public string IP { set; get; }
        public string RawCommand { set; get; }
        public string CommandParameter { set; get; }
        public bool IsLock { set; get; }

        #endregion

        #region ##### Result #####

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
