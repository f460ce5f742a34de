/*
 * Presents one logged OSD lock command for a history list. Every editable property forwards to the
 * wrapped OSDLockCommandHistoryModel and raises a change notification only when the value actually
 * differs. SendTimeText and ResponseTimeText derive display strings from the stored times on each
 * read.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.UIClass;
using System;

namespace lanlaLia.ViewModel
{
    public class OSDLockCommandHistoryVM : ViewModelBase
    {
        /// <summary>
        /// Set only by the constructor, with no null check, so every property access assumes a
        /// model was given.
        /// </summary>
        private OSDLockCommandHistoryModel _model;
        private string _sendTimeText;
        private string _responseTimeText;
        /// <summary>
        /// Holds the model by reference, so setters here change the caller's object.
        /// </summary>
        public OSDLockCommandHistoryVM(OSDLockCommandHistoryModel model)
        {
            _model = model;
        }
        public string DeviceName
        {
            get { return _model.DeviceName; }
            set
            {
                if (_model.DeviceName != value)
                {
                    _model.DeviceName = value;
                    RaisePropertyChanged("DeviceName");
                }
            }
        }

        public string CommandText
        {
            get { return _model.RawCommand; }
            set
            {
                if (_model.RawCommand != value)
                {
                    _model.RawCommand = value;
                    RaisePropertyChanged("CommandText");
                }
            }
        }

        public bool IsLock
        {
            get { return _model.IsLock; }
            set
            {
                if (_model.IsLock != value)
                {
                    _model.IsLock = value;
                    RaisePropertyChanged("IsLock");
                }
            }
        }

        public string IP
        {
            get { return _model.IP; }
            set
            {
                if (_model.IP != value)
                {
                    _model.IP = value;
                    RaisePropertyChanged("IP");
                }
            }
        }

        public DateTime SendTime
        {
            get { return _model.SendTime; }
            set
            {
                if (_model.SendTime != value)
                {
                    _model.SendTime = value;
                    RaisePropertyChanged("SendTime");
                }
            }
        }

        public DateTime ResponseTime
        {
            get { return _model.ResponseTime; }
            set
            {
                if (_model.ResponseTime != value)
                {
                    _model.ResponseTime = value;
                    RaisePropertyChanged("ResponseTime");
                }
            }
        }

        /// <summary>
        /// IsFail, IsSuccess and IsTimeout are separate model flags; nothing here keeps them
        /// mutually exclusive.
        /// </summary>
        public bool IsFail
        {
            get { return _model.IsFail; }
            set
            {
                if (_model.IsFail != value)
                {
                    _model.IsFail = value;
                    RaisePropertyChanged("IsFail");
                }
            }
        }

        public bool IsSuccess
        {
            get { return _model.IsSuccess; }
            set
            {
                if (_model.IsSuccess != value)
                {
                    _model.IsSuccess = value;
                    RaisePropertyChanged("IsSuccess");
                }
            }
        }

        public bool IsTimeout
        {
            get { return _model.IsTimeout; }
            set
            {
                if (_model.IsTimeout != value)
                {
                    _model.IsTimeout = value;
                    RaisePropertyChanged("IsTimeout");
                }
            }
        }

        public string SendTimeText
        {
            get
            {
                // Recomputed on every read; DateTime.MinValue marks a time that was never set and
                // shows as "--", anything else goes through the localized formatter with all three
                // flags true.
                _sendTimeText = "--";
                if (SendTime == DateTime.MinValue)
                {

                }
                else
                {
                    _sendTimeText = CulturesHelper.GetLocalDateTimeFormat(SendTime, true, true, true);
                }
                // Setting SendTime raises only "SendTime", so a view bound to this text is not
                // told to refresh when the time changes.
                return _sendTimeText;
            }
        }

        public string ResponseTimeText
        {
            get
            {
                // Same rule applied to ResponseTime: an unset MinValue gives "--".
                _responseTimeText = "--";
                if (ResponseTime == DateTime.MinValue)
                {

                }
                else
                {
                    _responseTimeText = CulturesHelper.GetLocalDateTimeFormat(ResponseTime, true, true, true);
                }
                return _responseTimeText;
            }
        }


        /// <summary>
        /// Who created the entry, as stored on the model; passed through unchanged.
        /// </summary>
        public string CreatorName
        {
            get { return _model.CreatorName; }
            set
            {
                if (_model.CreatorName != value)
                {
                    _model.CreatorName = value;
                    RaisePropertyChanged("CreatorName");
                }
            }
        }
    }
}
