/*
 * Wraps a DeviceCommandHistoryModel for display, exposing each model field as a property that
 * raises a change notification only on a real change. It also builds three display strings afresh
 * on every read. CommandText turns the command kind and parameter into localized text from the
 * application resources. SendTimeText and ResponseTimeText format the two times, or show "--" for
 * an unset time. The RawCommand, CommandKind, SendTime and ResponseTime setters also notify the
 * derived string each one feeds, so bindings to both refresh together.
 */
using System;
using System.Windows;
using lanlaLia.Enums;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.UIClass;

namespace lanlaLia.ViewModel
{
    public class CommandHistoryVM : Common.ViewModelBase
    {
        /// <summary>
        /// Every pass-through property below reads and writes this model directly, and the view
        /// model keeps no separate copy of those values.
        /// </summary>
        private DeviceCommandHistoryModel _model;
        /// <summary>
        /// These fields only hold the last computed text, because the matching getters rebuild them
        /// on every read.
        /// </summary>
        private string _sendTimeText;
        private string _responseTimeText;
        private string _commandText;

        public CommandHistoryVM(DeviceCommandHistoryModel model)
        {
            // The given model is stored as it is, and each property change afterwards is written
            // into it.
            _model = model;
        }

        public CommandHistoryVM()
        {
            // The parameterless form starts from a fresh model, so properties can be read before
            // any value is assigned.
            _model = new DeviceCommandHistoryModel();
        }

        /// <summary>
        /// 設備名稱
        /// </summary>
        public string DeviceName
        {
            get { return _model.DeviceName; }
            set
            {
                // Each setter here writes through to the model and notifies only when the model's
                // current value differs from the new one.
                if (_model.DeviceName != value)
                {
                    _model.DeviceName = value;
                    RaisePropertyChanged("DeviceName");
                }
            }
        }

        /// <summary>
        /// 場域名稱
        /// </summary>
        public string BatchName
        {
            get { return _model.BatchName; }
            set
            {
                if (_model.BatchName != value)
                {
                    _model.BatchName = value;
                    RaisePropertyChanged("BatchName");
                }
            }
        }
        /// <summary>
        /// 設備類型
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
        /// <summary>
        /// 設備IP
        /// </summary>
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
        /// 指令類型
        /// </summary>
        public DeviceCommandTypeEnum CommandType
        {
            get { return _model.CommandType; }
            set
            {
                if (_model.CommandType != value)
                {
                    _model.CommandType = value;
                    RaisePropertyChanged("CommandType");
                }
            }
        }
        /// <summary>
        /// 原始指令訊息
        /// </summary>
        public string RawCommand
        {
            get { return _model.RawCommand; }
            set
            {
                if (_model.RawCommand != value)
                {
                    _model.RawCommand = value;
                    RaisePropertyChanged("RawCommand");
                    // CommandText falls back to RawCommand for Unknown and for kinds without a
                    // case, so it is notified along with the raw command.
                    RaisePropertyChanged("CommandText");
                }
            }
        }
        /// <summary>
        /// 指令參數
        /// </summary>
        public string CommandParam
        {
            get { return _model.CommandParam; }
            set
            {
                if (_model.CommandParam != value)
                {
                    _model.CommandParam = value;
                    RaisePropertyChanged("CommandParam");
                }
            }
        }
        /// <summary>
        /// 指令種類
        /// </summary>
        public DeviceCommandKindEnum CommandKind
        {
            get { return _model.CommandKind; }
            set
            {
                if (_model.CommandKind != value)
                {
                    _model.CommandKind = value;
                    RaisePropertyChanged("CommandKind");
                    // The kind chooses the CommandText branch, so the derived text is notified
                    // too.
                    RaisePropertyChanged("CommandText");
                }
            }
        }
        public string CommandText
        {
            get
            {
                // Each kind maps to a resource string, and some kinds add the parameter. For
                // example, VIOSO_ChangeVolume with CommandParam "30" gives the str_ChangeVolume
                // text plus " 30". PowerOFF and VIOSO_PowerOFF share one key, as do the MuteON and
                // MuteOFF pairs.
                switch (CommandKind)
                {
                    case DeviceCommandKindEnum.Unknown:
                        _commandText = RawCommand;
                        break;
                    case DeviceCommandKindEnum.PowerON:
                        // A cast with "as" yields null when the resource is not a string, while
                        // FindResource itself throws for a missing key.
                        _commandText = App.Current.FindResource("str_PowerOn") as String;
                        break;
                    case DeviceCommandKindEnum.PowerOFF:
                        _commandText = App.Current.FindResource("str_PowerOff") as String;
                        break;
                    case DeviceCommandKindEnum.AVMuteON:
                        _commandText = App.Current.FindResource("str_AVMuteOn") as String;
                        break;
                    case DeviceCommandKindEnum.AVMuteOFF:
                        _commandText = App.Current.FindResource("str_AVMuteOff") as String;
                        break;
                    case DeviceCommandKindEnum.MuteON:
                        _commandText = App.Current.FindResource("str_MuteOn") as String;
                        break;
                    case DeviceCommandKindEnum.MuteOFF:
                        _commandText = App.Current.FindResource("str_MuteOff") as String;
                        break;
                    case DeviceCommandKindEnum.WOL:
                        _commandText = App.Current.FindResource("str_WakeOnLAN") as String;
                        break;
                    case DeviceCommandKindEnum.InputSource:
                        {
                            // isMivatix is computed but does not affect the text.
                            var isMivatix = (DeviceType == DeviceTypeEnum.DeviceType.MivatixIFPRS232);
                            // CommandParam passes through InputSourceEnumerator twice, first to a
                            // number and then to its display string, which is added after a space.
                            var typeNumber = InputSourceEnumerator.ConvertWriteNumber(CommandParam);
                            var param = InputSourceEnumerator.GetString(typeNumber);
                            _commandText = App.Current.FindResource("str_InputSource") as String;
                            _commandText += " " + param;
                            break;
                        }
                    case DeviceCommandKindEnum.SendBroadcast:
                        {
                            var BCUrl = CommandParam;
                            _commandText = App.Current.FindResource("str_SendBroadcast") as String; 
                            // The broadcast parameter is added after a colon with no space, unlike
                            // the kinds that add their parameter after a space.
                            _commandText += ":" + BCUrl;
                            break;
                        }
                    case DeviceCommandKindEnum.StopBroadcast:
                        _commandText = App.Current.FindResource("str_StopBroadcast") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_Restart:
                        _commandText = App.Current.FindResource("str_Restart") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_PowerOFF:
                        _commandText = App.Current.FindResource("str_PowerOff") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_Recalibrate:
                        _commandText = App.Current.FindResource("str_Recalibrate") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_StopRecalibrate:
                        _commandText = App.Current.FindResource("str_StopRecalibrate") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_Previous:
                        _commandText = App.Current.FindResource("str_Previous") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_Play:
                        _commandText = App.Current.FindResource("str_Play") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_Next:
                        _commandText = App.Current.FindResource("str_Next") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_Pause:
                        _commandText = App.Current.FindResource("str_Pause") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_Stop:
                        _commandText = App.Current.FindResource("str_Stop") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_ShowModeON:
                        _commandText = App.Current.FindResource("str_ShowModeOn") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_ShowModeOFF:
                        _commandText = App.Current.FindResource("str_ShowModeOff") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_MuteON:
                        _commandText = App.Current.FindResource("str_MuteOn") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_MuteOFF:
                        _commandText = App.Current.FindResource("str_MuteOff") as String;
                        break;
                    case DeviceCommandKindEnum.VIOSO_ChangeVolume:
                        _commandText = App.Current.FindResource("str_ChangeVolume") as String;
                        // The volume parameter is added as it was received, after a space, with no
                        // conversion.
                        _commandText += " " + CommandParam;
                        break;
                    default:
                        // Kinds without a case fall back to the raw command text, the same as
                        // Unknown.
                        _commandText = RawCommand;
                        break;
                }
                return _commandText;
            }
        }

        /// <summary>
        /// 是否成功
        /// </summary>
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
        /// <summary>
        /// 是否失敗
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
        /// <summary>
        /// 是否逾時
        /// </summary>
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
        /// <summary>
        /// 發送時間
        /// </summary>
        public DateTime SendTime
        {
            get { return _model.SendTime; }
            set
            {
                if (_model.SendTime != value)
                {
                    _model.SendTime = value;
                    RaisePropertyChanged(nameof(SendTime));
                    // SendTimeText is derived from this time, so its binding is notified with it.
                    RaisePropertyChanged(nameof(SendTimeText));
                }
            }
        }
        public DateTime ResponseTime
        {
            get { return _model.ResponseTime; }
            set
            {
                if(_model.ResponseTime != value)
                {
                    _model.ResponseTime = value;
                    RaisePropertyChanged(nameof(ResponseTime));
                    // ResponseTimeText is derived from this time, so it is notified alongside it.
                    RaisePropertyChanged(nameof(ResponseTimeText));
                }
            }
        }

        /// <summary>
        /// UI顯示用，發送時間
        /// </summary>
        public string SendTimeText
        {
            get
            {
                _sendTimeText = "--";
                // DateTime.MinValue marks an unset time and shows as "--". Any other time is
                // formatted through CulturesHelper with the same flags as ResponseTimeText.
                if(SendTime != DateTime.MinValue)
                {
                    _sendTimeText = CulturesHelper.GetLocalDateTimeFormat(SendTime, true, true, true, false);
                }
                return _sendTimeText;
            }
        }

        /// <summary>
        /// UI顯示用，回應時間
        /// </summary>
        public string ResponseTimeText 
        {
            get
            {
                _responseTimeText = "--";
                // This follows the same rule as SendTimeText; for example, a model whose response
                // time was never assigned keeps the default DateTime.MinValue and shows "--".
                if(ResponseTime != DateTime.MinValue)
                {
                    _responseTimeText = CulturesHelper.GetLocalDateTimeFormat(ResponseTime, true, true, true, false);
                }
                return _responseTimeText;

            }
        }

        /// <summary>
        /// 操作人的名稱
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
