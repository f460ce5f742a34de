/*
 * Holds one row of a combined history list, normalising several kinds of log entries into a single
 * set of bindable fields. Each ParseFrom overload reads one source history or log view model and
 * fills the type, a localised type label, the schedule name, command text, creator, time and
 * result flags. Labels are looked up from application resources by key. All the setters raise a
 * notification only when the value actually changes.
 */
using Newtonsoft.Json;
using lanlaLia.Common;
using lanlaLia.Enums;
using lanlaLia.Interface;
using lanlaLia.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using static lanlaLia.Interface.CommandFromEnumerator;

namespace lanlaLia.ViewModel
{
    // simplified view largely modified from Control History View

    public class HistoryComplexLogVM : ViewModelBase
    {
        private HistoryTypeEnum _historyType;
        private string _historyTypeText;
        private ViewEnum _comeFromType;
        private string  _comeFromName;
        private string _scheduleName;
        private string _commandText;
        private string _creatorName;
        private DateTime _responseTime;
        private string _responseTimeText;
        private bool _isSuccess;
        private bool _isFail;
        private bool _isTimeout;

        /// <summary>
        /// Fields start at their defaults; a row is filled by calling one ParseFrom overload.
        /// </summary>
        public HistoryComplexLogVM()
        {
        }

        /// <summary>
        /// The equality guard keeps repeated assignments of the same value from raising
        /// notifications.
        /// </summary>
        public HistoryTypeEnum HistoryType
        {
            get
            {
                return _historyType;
            }
            set
            {
                if (_historyType != value)
                {
                    _historyType = value;
                    RaisePropertyChanged("HistoryType");
                }
            }
        }
        public string HistoryTypeText
        {
            get
            {
                return _historyTypeText;
            }
            set
            {
                if (_historyTypeText != value)
                {
                    _historyTypeText = value;
                    RaisePropertyChanged("HistoryTypeText");
                }
            }
        }

        /// <summary>
        /// No ParseFrom overload sets this, so it stays at the enum default unless assigned from
        /// outside.
        /// </summary>
        public ViewEnum ComeFromType
        {
            get
            {
                return _comeFromType;
            }
            set
            {
                if (_comeFromType != value)
                {
                    _comeFromType = value;
                    RaisePropertyChanged("ComeFromType");
                }
            }
        }
        public string ComeFromName
        {
            get
            {
                return _comeFromName;
            }
            set
            {
                if (_comeFromName != value)
                {
                    _comeFromName = value;
                    RaisePropertyChanged("ComeFromName");
                }
            }
        }

        public string ScheduleName
        {
            get
            {
                return _scheduleName;
            }
            set
            {
                if (_scheduleName != value)
                {
                    _scheduleName = value;
                    RaisePropertyChanged("ScheduleName");
                }
            }
        }
        public string CommandText
        {
            get
            {
                return _commandText;
            }
            set
            {
                if (_commandText != value)
                {
                    _commandText = value;
                    RaisePropertyChanged("CommandText");
                }
            }
        }

        public string CreatorName
        {
            get
            {
                return _creatorName;
            }
            set
            {
                if (_creatorName != value)
                {
                    _creatorName = value;
                    RaisePropertyChanged("CreatorName");
                }
            }
        }
        /// <summary>
        /// Also raises ResponseTimeText, although the text is a separate field that each ParseFrom
        /// sets right after.
        /// </summary>
        public DateTime ResponseTime
        {
            get
            {
                return _responseTime;
            }
            set
            {
                if (_responseTime != value)
                {
                    _responseTime = value;
                    RaisePropertyChanged("ResponseTime");
                    RaisePropertyChanged("ResponseTimeText");
                }
            }
        }
        /// <summary>
        /// Stored apart from ResponseTime; the overloads copy the source's preformatted text
        /// instead of formatting it here.
        /// </summary>
        public string ResponseTimeText
        {
            get
            {
                return _responseTimeText;
            }
            set
            {
                if (_responseTimeText != value)
                {
                    _responseTimeText = value;
                    RaisePropertyChanged("ResponseTimeText");
                }
            }
        }
        public bool IsSuccess
        {
            get
            {
                return _isSuccess;
            }
            set
            {
                if (_isSuccess != value)
                {
                    _isSuccess = value;
                    RaisePropertyChanged("IsSuccess");
                }
            }
        }
        public bool IsFail
        {
            get
            {
                return _isFail;
            }
            set
            {
                if (_isFail != value)
                {
                    _isFail = value;
                    RaisePropertyChanged("IsFail");
                }
            }
        }
        public bool IsTimeout
        {
            get
            {
                return _isTimeout;
            }
            set
            {
                if (_isTimeout != value)
                {
                    _isTimeout = value;
                    RaisePropertyChanged("IsTimeout");
                }
            }
        }


        /// <summary>
        /// Only Control and Message set the type fields; for any other command type, HistoryType
        /// and HistoryTypeText keep their previous values. ComeFromName is not set from this
        /// source.
        /// </summary>
        public void ParseFrom(CommandHistoryVM cmdHistory)
        {
            switch (cmdHistory.CommandType)
            {
                case DeviceCommandTypeEnum.Control:
                    HistoryType = HistoryTypeEnum.Control;
                    // FindResource throws if the key is not in the application resources, and the
                    // cast requires the resource to be a string.
                    HistoryTypeText = (string)Application.Current.FindResource("str_Control");
                    break;
                case DeviceCommandTypeEnum.Message:
                    HistoryType = HistoryTypeEnum.Message;
                    HistoryTypeText = (string)Application.Current.FindResource("str_Message");
                    break;

            }
            // This marker fills rows with no schedule; only the schedule overload sets a real
            // name.
            ScheduleName = "- -";
            CommandText = cmdHistory.CommandText;
            CreatorName = cmdHistory.CreatorName;
            ResponseTime = cmdHistory.ResponseTime;
            ResponseTimeText = cmdHistory.ResponseTimeText;
            IsSuccess = cmdHistory.IsSuccess;
            IsFail = cmdHistory.IsFail;
            IsTimeout = cmdHistory.IsTimeout;
        }
        /// <summary>
        /// Schedule-driven entries are always labelled as Control.
        /// </summary>
        public void ParseFrom(ScheduleCommandHistoryVM schedHistory)
        {
            HistoryType = HistoryTypeEnum.Control;
            HistoryTypeText = (string)Application.Current.FindResource("str_Control");
            ScheduleName = schedHistory.ScheduleName;

            // The device name becomes the source name shown in the row.
            ComeFromName = schedHistory.DeviceName;
            CommandText = schedHistory.CommandText;
            CreatorName = schedHistory.CreatorName;
            ResponseTime = schedHistory.ResponseTime;
            ResponseTimeText = schedHistory.ResponseTimeText;
            IsSuccess = schedHistory.IsSuccess;
            IsFail = schedHistory.IsFail;
            IsTimeout = schedHistory.IsTimeout;
        }
        public void ParseFrom(OSDLockCommandHistoryVM osdLockHistory)
        {
            HistoryType = HistoryTypeEnum.OSDLock;
            HistoryTypeText = (string)Application.Current.FindResource("str_OSDLock");
            ScheduleName = "- -";
            ComeFromName = osdLockHistory.DeviceName;
            // The lock direction picks the command text; a lock reuses the same label key as its
            // history type.
            if (osdLockHistory.IsLock)
            {
                CommandText = (string)Application.Current.FindResource("str_OSDLock");
            }
            else
            {
                CommandText = (string)Application.Current.FindResource("str_OSDUnlock");
            }
            CreatorName = osdLockHistory.CreatorName;
            ResponseTime = osdLockHistory.ResponseTime;
            ResponseTimeText = osdLockHistory.ResponseTimeText;
            IsSuccess = osdLockHistory.IsSuccess;
            IsFail = osdLockHistory.IsFail;
            IsTimeout = osdLockHistory.IsTimeout;
        }
        /// <summary>
        /// The result fields are copied first, and the command text is assembled last from the
        /// broadcast content flags.
        /// </summary>
        public void ParseFrom(AdvBroadcastCommandHistoryVM advBrdcstHistory)
        {
            HistoryType = HistoryTypeEnum.Broadcast;
            HistoryTypeText = (string)Application.Current.FindResource("str_Broadcast");
            ScheduleName = "- -";
            ComeFromName = advBrdcstHistory.DeviceName;
            CreatorName = advBrdcstHistory.CreatorName;
            ResponseTime = advBrdcstHistory.ResponseTime;
            ResponseTimeText = advBrdcstHistory.ResponseTimeText;
            IsSuccess = advBrdcstHistory.IsSuccess;
            IsFail = advBrdcstHistory.IsFail;
            IsTimeout = advBrdcstHistory.IsTimeout;
            // Builds one labelled line per flagged content kind, each ending in a newline, and
            // appends the stop label last without one. For example, text and image flags give two
            // lines; with no flags set, the text stays empty.
            string cmdText = "";
            if (advBrdcstHistory.IsTextMessage)
            {
                cmdText += (string)Application.Current.FindResource("str_Text") + ":" + advBrdcstHistory.TextContent + Environment.NewLine;
            }
            if (advBrdcstHistory.IsImageMessage)
            {
                cmdText += (string)Application.Current.FindResource("str_Image") + ":" + advBrdcstHistory.ImageFileName + Environment.NewLine;
            }
            if (advBrdcstHistory.IsYoutubeLink)
            {
                cmdText += (string)Application.Current.FindResource("str_YouTube") + ":" + advBrdcstHistory.YoutubeLinkUrl + Environment.NewLine;
            }
            if (advBrdcstHistory.IsStopBroadcast)
            {
                cmdText += (string)Application.Current.FindResource("str_StopBroadcast");
            }
            CommandText = cmdText;
        }
        /// <summary>
        /// Settings clone logs use their finish time as the response time and map their result enum
        /// to the three flags.
        /// </summary>
        public void ParseFrom(OSDLogVM osdLog)
        {
            HistoryType = HistoryTypeEnum.OSDClone;
            HistoryTypeText = (string)Application.Current.FindResource("str_SettingsClone");
            ScheduleName = "- -";
            ComeFromName = osdLog.DeviceName;
            // An export maps to the backup label; anything else maps to restore.
            if (osdLog.IsExport)
            {
                CommandText = (string)Application.Current.FindResource("str_Backup");
            }
            else
            {
                CommandText = (string)Application.Current.FindResource("str_Restore");
            }
            CreatorName = osdLog.CreatorName;
            ResponseTime = osdLog.FinishTime;
            ResponseTimeText = osdLog.FinishTimeText;
            // Unknown is shown as a timeout, and a result other than the three compared values
            // leaves all three flags false.
            IsSuccess = osdLog.Result == OSDCloneResult.Success;
            IsFail = osdLog.Result == OSDCloneResult.Fail;
            IsTimeout = osdLog.Result == OSDCloneResult.Unknown;
        }
        /// <summary>
        /// The log's error flag maps to IsFail, and the timeout flag is always false for this
        /// source.
        /// </summary>
        public void ParseFrom(SmartCalibrationLogVM scLog)
        {
            HistoryType = HistoryTypeEnum.SmartCalibration;
            HistoryTypeText = (string)Application.Current.FindResource("str_Advanced");
            ScheduleName = "- -";
            ComeFromName = scLog.DeviceName;
            CommandText = scLog.CommandTypeText;
            CreatorName = scLog.CreatorName;
            ResponseTime = scLog.EndTime;
            ResponseTimeText = scLog.EndTimeText;
            IsSuccess = scLog.IsSuccess;
            IsFail = scLog.IsError;
            IsTimeout = false;
        }
    }
}
