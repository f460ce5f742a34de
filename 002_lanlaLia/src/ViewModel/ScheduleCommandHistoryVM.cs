/*
 * Presents one logged schedule command for a history list, forwarding each property to a
 * ScheduleCommandHistoryModel and raising change notifications only on real changes. CommandText
 * turns the stored command kind and parameter into a localized label from the application's
 * resources, falling back to the raw command text. Setters that feed CommandText also announce it,
 * so a bound label follows RawCommand and CommandKind edits. The time text properties render unset
 * times as "--".
 */
using lanlaLia.Common;
using lanlaLia.Enums;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.UIClass;
using System;

namespace lanlaLia.ViewModel
{
    public class ScheduleCommandHistoryVM : ViewModelBase
    {
        /// <summary>
        /// Source of every value except the cached text fields; there is no null check, so a
        /// constructor must set it before any property is read.
        /// </summary>
        private ScheduleCommandHistoryModel _model;
        private string _sendTimeText;
        private string _responseTimeText;
        private string _commandText;

        /// <summary>
        /// Keeps the given model by reference; edits through this view model land on the caller's
        /// object.
        /// </summary>
        public ScheduleCommandHistoryVM(ScheduleCommandHistoryModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Starts from a new empty model, for building an entry field by field through the setters.
        /// </summary>
        public ScheduleCommandHistoryVM()
        {
            _model = new ScheduleCommandHistoryModel();
        }
        public string ScheduleName
        {
            get { return _model.ScheduleName; }
            set
            {
                if (_model.ScheduleName != value)
                {
                    _model.ScheduleName = value;
                    RaisePropertyChanged("ScheduleName");
                }
            }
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

        public string RawCommand
        {
            get { return _model.RawCommand; }
            set
            {
                if (_model.RawCommand != value)
                {
                    _model.RawCommand = value;
                    RaisePropertyChanged("RawCommand");
                    // CommandText returns RawCommand for Unknown and unlisted kinds, so its
                    // binding must be told to re-read.
                    RaisePropertyChanged("CommandText");
                }
            }
        }

        public string CommandParam
        {
            get { return _model.CommandParam; }
            set
            {
                if (_model.CommandParam != value)
                {
                    _model.CommandParam = value;
                    // Unlike RawCommand and CommandKind, this setter raises only its own name,
                    // even though the InputSource and SendBroadcast labels are built from
                    // CommandParam.
                    RaisePropertyChanged("CommandParam");
                }
            }
        }

        public DeviceCommandKindEnum CommandKind
        {
            get { return _model.CommandKind; }
            set
            {
                if (_model.CommandKind != value)
                {
                    _model.CommandKind = value;
                    RaisePropertyChanged("CommandKind");
                    // Switching the kind changes which label CommandText produces.
                    RaisePropertyChanged("CommandText");
                }
            }
        }

        public string CommandText
        {
            // Computed on every read; _commandText only keeps the last result. FindResource throws
            // if a key is missing, and the cast requires the resource to be a string.
            get
            {
                switch (CommandKind)
                {
                    case DeviceCommandKindEnum.Unknown:
                        _commandText = RawCommand;
                        break;
                    case DeviceCommandKindEnum.PowerON:
                        // Each fixed kind maps to one resource key; the lookup happens at read
                        // time, so the label follows whatever resources are loaded at that moment.
                        _commandText = (string)App.Current.FindResource("str_PowerOn");
                        break;
                    case DeviceCommandKindEnum.PowerOFF:
                        _commandText = (string)App.Current.FindResource("str_PowerOff");
                        break;
                    case DeviceCommandKindEnum.AVMuteON:
                        _commandText = (string)App.Current.FindResource("str_AVMuteOn");
                        break;
                    case DeviceCommandKindEnum.AVMuteOFF:
                        _commandText = (string)App.Current.FindResource("str_AVMuteOff");
                        break;
                    case DeviceCommandKindEnum.MuteON:
                        _commandText = (string)App.Current.FindResource("str_MuteOn");
                        break;
                    case DeviceCommandKindEnum.MuteOFF:
                        _commandText = (string)App.Current.FindResource("str_MuteOff");
                        break;
                    case DeviceCommandKindEnum.WOL:
                        _commandText = (string)App.Current.FindResource("str_WakeOnLAN");
                        break;
                    case DeviceCommandKindEnum.InputSource:
                        // CommandParam goes through InputSourceEnumerator.ConvertWriteNumber and
                        // then GetString, and the result follows the localized prefix after a
                        // space.
                        string param = InputSourceEnumerator.GetString(InputSourceEnumerator.ConvertWriteNumber(CommandParam));

                        _commandText = (string)App.Current.FindResource("str_InputSource") + " " + param;
                        break;
                    case DeviceCommandKindEnum.SendBroadcast:
                        string text = CommandParam;
                        // The broadcast text is appended after a colon with no space, e.g.
                        // parameter "Hello" gives the str_SendBroadcast label followed by
                        // ":Hello".
                        _commandText = (string)App.Current.FindResource("str_SendBroadcast") + ":" + text;
                        break;
                    case DeviceCommandKindEnum.StopBroadcast:
                        _commandText = (string)App.Current.FindResource("str_StopBroadcast");
                        break;
                    // Kinds without a case here show the raw command, same as Unknown.
                    default:
                        _commandText = RawCommand;
                        break;
                }
                return _commandText;
            }
        }

        /// <summary>
        /// Stored and announced like the other fields; CommandText does not use it.
        /// </summary>
        public DeviceTypeEnum.DeviceType DeviceType
        {
            get { return _model.DeviceType; }
            set
            {
                if (_model.DeviceType != value)
                {
                    _model.DeviceType = value;
                    RaisePropertyChanged("DeviceType");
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

        /// <summary>
        /// Stored and shown as given; nothing here interprets it.
        /// </summary>
        public string ComeFrom
        {
            get { return _model.ComeFrom; }
            set
            {
                if (_model.ComeFrom != value)
                {
                    _model.ComeFrom = value;
                    RaisePropertyChanged("ComeFrom");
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
        /// The three outcome flags are independent booleans on the model; nothing here keeps only
        /// one of them true.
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
                // MinValue means the time was never set; any other value is shown through the
                // localized formatter.
                _sendTimeText = "--";
                if (SendTime == DateTime.MinValue)
                {

                }
                else
                {
                    _sendTimeText = CulturesHelper.GetLocalDateTimeFormat(SendTime, true, true, true);
                }
                return _sendTimeText;
            }
        }

        public string ResponseTimeText
        {
            get
            {
                // Same rule for the response time; neither text property is re-announced when its
                // DateTime changes.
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
        /// Passed through to the model like the other plain fields.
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
