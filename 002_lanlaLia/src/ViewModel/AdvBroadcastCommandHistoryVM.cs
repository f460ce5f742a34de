/*
 * Wraps one history record of a broadcast command sent to a device so a WPF view can bind to it.
 * Most properties read and write straight through to the model given to the constructor, so an
 * edit here changes that model instance. They raise a change notification only when the value
 * actually differs. CommandText lives only in the wrapper. Three text properties are computed for
 * display: the batch name in parentheses, and the send and response times.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.UIClass;
using System;

namespace lanlaLia.ViewModel
{
    public class AdvBroadcastCommandHistoryVM : ViewModelBase
    {

        /// <summary>
        /// Every pass-through property dereferences this field, so the constructor argument must
        /// not be null.
        /// </summary>
        private AdvBroadcastCommandHistoryModel _model;
        /// <summary>
        /// CommandText lives only here; it is never written to the model.
        /// </summary>
        private string _commandText;
        /// <summary>
        /// These backing fields are overwritten by their getters on every read, so they act only as
        /// scratch caches.
        /// </summary>
        private string _batchNameText;
        private string _sendTimeText;
        private string _responseTimeText;

        public AdvBroadcastCommandHistoryVM(AdvBroadcastCommandHistoryModel model)
        {
            // Stores the model as given and reads nothing from it here. Bound values reflect
            // whatever the model holds when the view reads them.
            _model = model;
        }

        public string DeviceName
        {
            get
            {
                return _model.DeviceName;
            }
            set
            {
                // Pass-through setters compare with the model's current value first, so assigning
                // the same value raises no notification. The other model-backed properties follow
                // the same pattern.
                if (_model.DeviceName != value)
                {
                    _model.DeviceName = value;
                    RaisePropertyChanged(nameof(DeviceName));
                }
            }
        }
        public string BatchName
        {
            get
            {
                return _model.BatchName;
            }
            set
            {
                if (_model.BatchName != value)
                {
                    _model.BatchName = value;
                    // Only BatchName is raised. BatchNameText, which derives from it, gets no
                    // notification from this setter.
                    RaisePropertyChanged(nameof(BatchName));
                }
            }
        }
        public string BatchNameText
        {
            get
            {
                // A null or empty batch name gives an empty string; any other name is wrapped in
                // parentheses, e.g. "Night" becomes "(Night)".
                if (_model.BatchName == null || _model.BatchName == "")
                {
                    return "";
                }
                else
                {
                    _batchNameText = "(" + _model.BatchName + ")";
                    return _batchNameText;
                }
            }
            set
            {
                // A value set here is stored and announced, but the getter never returns it; it
                // always rebuilds the text from the model's BatchName.
                if (_batchNameText != value)
                {
                    _batchNameText = value;
                    RaisePropertyChanged(nameof(BatchNameText));
                }
            }
        }
        public string IP
        {
            get
            {
                return _model.IP;
            }
            set
            {
                if (_model.IP != value)
                {
                    _model.IP = value;
                    RaisePropertyChanged(nameof(IP));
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
                    RaisePropertyChanged(nameof(CommandText));
                }
            }
        }
        public bool IsStopBroadcast
        {
            get
            {
                // The message-type flags (text, marquee, image, link) and the size flags are each
                // stored as given. Nothing in this wrapper keeps them mutually exclusive.
                return _model.IsStopBroadcast;
            }
            set
            {
                if (_model.IsStopBroadcast != value)
                {
                    _model.IsStopBroadcast = value;
                    RaisePropertyChanged(nameof(IsStopBroadcast));
                }
            }
        }
        public bool IsTextMessage
        {
            get
            {
                return _model.IsTextMessage;
            }
            set
            {
                if (_model.IsTextMessage != value)
                {
                    _model.IsTextMessage = value;
                    RaisePropertyChanged(nameof(IsTextMessage));
                }
            }
        }
        public bool IsMarquee
        {
            get
            {
                return _model.IsMarquee;
            }
            set
            {
                if (_model.IsMarquee != value)
                {
                    _model.IsMarquee = value;
                    RaisePropertyChanged(nameof(IsMarquee));
                }
            }
        }
        public bool IsImageMessage
        {
            get
            {
                return _model.IsImageMessage;
            }
            set
            {
                if (_model.IsImageMessage != value)
                {
                    _model.IsImageMessage = value;
                    RaisePropertyChanged(nameof(IsImageMessage));
                }
            }
        }
        public bool IsYoutubeLink
        {
            get
            {
                return _model.IsYoutubeLink;
            }
            set
            {
                if (_model.IsYoutubeLink != value)
                {
                    _model.IsYoutubeLink = value;
                    RaisePropertyChanged(nameof(IsYoutubeLink));
                }
            }
        }
        public bool IsFullScreen
        {
            get
            {
                return _model.IsFullScreen;
            }
            set
            {
                if (_model.IsFullScreen != value)
                {
                    _model.IsFullScreen = value;
                    RaisePropertyChanged(nameof(IsFullScreen));
                }
            }
        }
        public bool IsOriginalSize
        {
            get
            {
                return _model.IsOriginalSize;
            }
            set
            {
                if (_model.IsOriginalSize != value)
                {
                    _model.IsOriginalSize = value;
                    RaisePropertyChanged(nameof(IsOriginalSize));
                }
            }
        }
        public bool IsSuccess
        {
            get
            {
                // IsSuccess, IsFail and IsTimeout are independent flags on the model. This wrapper
                // never derives one from another, so any combination can be set.
                return _model.IsSuccess;
            }
            set
            {
                if (_model.IsSuccess != value)
                {
                    _model.IsSuccess = value;
                    RaisePropertyChanged(nameof(IsSuccess));
                }
            }
        }
        public string TextContent
        {
            get
            {
                return _model.TextContent;
            }
            set
            {
                if (_model.TextContent != value)
                {
                    _model.TextContent = value;
                    RaisePropertyChanged(nameof(TextContent));
                }
            }
        }
        public string ImageFileName
        {
            get
            {
                return _model.ImageFileName;
            }
            set
            {
                if (_model.ImageFileName != value)
                {
                    _model.ImageFileName = value;
                    RaisePropertyChanged(nameof(ImageFileName));
                }
            }
        }
        public string YoutubeLinkUrl
        {
            get
            {
                return _model.YoutubeLinkUrl;
            }
            set
            {
                if (_model.YoutubeLinkUrl != value)
                {
                    _model.YoutubeLinkUrl = value;
                    RaisePropertyChanged(nameof(YoutubeLinkUrl));
                }
            }
        }
        /// <summary>
        /// 設備開啟連線失敗
        /// </summary>
        public bool IsFail
        {
            get
            {
                return _model.IsFail;
            }
            set
            {
                if (_model.IsFail != value)
                {
                    _model.IsFail = value;
                    RaisePropertyChanged(nameof(IsFail));
                }
            }
        }
        /// <summary>
        /// 設備連線成功但是response超時
        /// </summary>
        public bool IsTimeout
        {
            get
            {
                return _model.IsTimeout;
            }
            set
            {
                if (_model.IsTimeout != value)
                {
                    _model.IsTimeout = value;
                    RaisePropertyChanged(nameof(IsTimeout));
                }
            }
        }
        public DateTime SendTime
        {
            get
            {
                return _model.SendTime;
            }
            set
            {
                // Only SendTime is raised. SendTimeText is not announced, so a binding to the text
                // shows the new time only when it re-reads the property.
                if (_model.SendTime != value)
                {
                    _model.SendTime = value;
                    RaisePropertyChanged(nameof(SendTime));
                }
            }
        }
        public DateTime ResponseTime
        {
            get
            {
                return _model.ResponseTime;
            }
            set
            {
                if (_model.ResponseTime != value)
                {
                    _model.ResponseTime = value;
                    RaisePropertyChanged(nameof(ResponseTime));
                }
            }
        }
        public string SendTimeText
        {
            get
            {
                // DateTime.MinValue means "not set" and displays as "- -". Any other value is
                // formatted by CulturesHelper.GetLocalDateTimeFormat with the flags shown.
                _sendTimeText = "- -";
                if (SendTime != DateTime.MinValue)
                {
                    _sendTimeText = CulturesHelper.GetLocalDateTimeFormat(SendTime, true, true, true, false);
                }
                return _sendTimeText;
            }
        }
        public string ResponseTimeText
        {
            get
            {
                // Uses the same MinValue rule and the same formatter call as SendTimeText. A
                // response time still at MinValue shows "- -" even when SendTimeText has a real
                // time.
                _responseTimeText = "- -";
                if (ResponseTime != DateTime.MinValue)
                {
                    _responseTimeText = CulturesHelper.GetLocalDateTimeFormat(ResponseTime, true, true, true, false);
                }
                return _responseTimeText;
            }
        }
        public string CreatorName
        {
            get
            {
                return _model.CreatorName;
            }
            set
            {
                // Uses the same compare-then-raise pass-through as the other model-backed
                // properties. It raises only CreatorName.
                if (_model.CreatorName != value)
                {
                    _model.CreatorName = value;
                    RaisePropertyChanged(nameof(CreatorName));
                }
            }
        }
    }
}
