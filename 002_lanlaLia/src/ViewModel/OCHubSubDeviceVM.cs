/*
 * Holds the displayed state of one device reached over RS-232 through a parent DeviceVM, and turns
 * user actions into raw command strings sent through that parent's SendSubDeviceRS232RawCommand.
 * Numeric readings use int.MinValue to mean "not read yet", and the text properties show that as
 * "N/A". Property setters raise change notifications only when the value actually changes, and the
 * numeric setters also notify the matching text property. Each Send method returns the parent's
 * response task. The multi-step sends run on a pool thread and block on each step so the steps
 * stay in order. ParentDevice must be set before any Send method is called, since none of them
 * check it for null.
 */
using Flurl.Http.Content;
using Grpc.Core;
using Newtonsoft.Json;
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using Serilog;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using static lanlaLia.Interface.DeviceTypeEnum;
using static lanlaLia.Interface.StateEnum;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Status properties start at placeholder values set by Init, and nothing in this class writes
    /// replies back into them; it only produces outgoing commands.
    /// </summary>
    public class OCHubSubDeviceVM : ViewModelBase
    {
        private DeviceVM _parentDevice;
        private bool _isLinkageControl;
        private ConsoleLogVM _consoleLog;
        private DeviceType _deviceType;
        private PortConnectStates _portConnectStatus;
        /// <summary>
        /// Like _inputSourceReadNumber and _volumeValue, int.MinValue here means no reading yet.
        /// </summary>
        private int _baudRate;
        private PowerStates _powerSatus;
        private MuteStates _muteStatus;
        private int _inputSourceReadNumber;
        private int _volumeValue;
        /// <summary>
        /// Volume text kept apart from _volumeValue; it is only replaced by "N/A" while the volume
        /// is int.MinValue.
        /// </summary>
        private string _volumeText;
        /// <summary>
        /// 父指令控制器
        /// </summary>
        public DeviceVM ParentDevice
        {
            get
            {
                return _parentDevice;
            }
            set
            {
                if (_parentDevice != value)
                {
                    _parentDevice = value;
                    RaisePropertyChanged(nameof(ParentDevice));
                }
            }
        }

        /// <summary>
        /// 是否聯動整合控制訊號
        /// </summary>
        public bool IsLinkageControl
        {
            get
            {
                // When a parent exists, its IsOCHubLinkageControl is the source of the value, and
                // the getter copies it into the local field so the last value stays if the parent
                // is later cleared.
                if (ParentDevice != null)
                {
                    _isLinkageControl = ParentDevice.IsOCHubLinkageControl;
                }
                return _isLinkageControl;
            }
            set
            {
                // The comparison uses the cached field, which matches the parent only as of the
                // last read of this property.
                if (_isLinkageControl != value)
                {
                    _isLinkageControl = value;
                    RaisePropertyChanged(nameof(IsLinkageControl));
                    if (ParentDevice != null)
                    {
                        // Writes through to the parent, so the next get on any instance sharing
                        // this parent returns the new value.
                        ParentDevice.IsOCHubLinkageControl = value;
                    }
                }
            }
        }

        /// <summary>
        /// 裝置類型
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                return _deviceType;
            }
            set
            {
                if (_deviceType != value)
                {
                    _deviceType = value;
                    RaisePropertyChanged(nameof(DeviceType));
                }
            }
        }

        /// <summary>
        /// 連線狀態
        /// </summary>
        public PortConnectStates PortConnectStatus
        {
            get => _portConnectStatus;
            set
            {
                if (_portConnectStatus == value)
                {
                    return;
                }
                _portConnectStatus = value;
                RaisePropertyChanged(nameof(PortConnectStatus));
            }
        }

        /// <summary>
        /// 傳輸速率
        /// </summary>
        public int BaudRate
        {
            get => _baudRate;
            set
            {
                if (_baudRate == value)
                {
                    return;
                }
                _baudRate = value;
                RaisePropertyChanged(nameof(BaudRate));
                // BaudRateText is computed, so it needs its own notification whenever the number
                // changes.
                RaisePropertyChanged(nameof(BaudRateText));
            }
        }

        /// <summary>
        /// Example: int.MinValue gives "N/A"; 9600 gives "9600".
        /// </summary>
        public string BaudRateText => BaudRate == int.MinValue ? "N/A" : BaudRate.ToString();

        /// <summary>
        /// 電源狀態
        /// </summary>
        public PowerStates PowerStatus
        {
            get
            {
                return _powerSatus;
            }
            set
            {
                if (_powerSatus != value)
                {
                    _powerSatus = value;
                    RaisePropertyChanged(nameof(PowerStatus));
                }
            }
        }

        /// <summary>
        /// 靜音狀態
        /// </summary>
        public MuteStates MuteStatus
        {
            get
            {
                return _muteStatus;
            }
            set
            {
                if (_muteStatus != value)
                {
                    _muteStatus = value;
                    RaisePropertyChanged(nameof(MuteStatus));
                }
            }
        }

        /// <summary>
        /// 輸入來源
        /// </summary>
        public int InputSourceReadNumber
        {
            get
            {
                return _inputSourceReadNumber;
            }
            set
            {
                if (_inputSourceReadNumber != value)
                {
                    _inputSourceReadNumber = value;
                    RaisePropertyChanged(nameof(InputSourceReadNumber));
                    // InputSourceText is derived from this number, so bound views must be told to
                    // re-read it too.
                    RaisePropertyChanged(nameof(InputSourceText));
                }
            }
        }

        /// <summary>
        /// 輸入來源名稱
        /// </summary>
        public string InputSourceText
        {
            get
            {
                // The number becomes its decimal string, goes through
                // InputSourceEnumerator.ConvertReadNumber, and that result is mapped to a name by
                // GetString; for example, 3 is passed as "3". Nothing is cached, so each read
                // repeats both lookups.
                var _number = InputSourceEnumerator.ConvertReadNumber(InputSourceReadNumber.ToString());
                var _source = InputSourceEnumerator.GetString(_number);
                return _source;
            }
        }

        /// <summary>
        /// 音量
        /// </summary>
        public int VolumeValue
        {
            get
            {
                return _volumeValue;
            }
            set
            {
                if (_volumeValue != value)
                {
                    _volumeValue = value;
                    RaisePropertyChanged(nameof(VolumeValue));
                    // This notification re-runs the "N/A" rule in the VolumeText getter; the
                    // stored text itself is not rebuilt from the number.
                    RaisePropertyChanged(nameof(VolumeText));
                }
            }
        }

        /// <summary>
        /// 音量
        /// </summary>
        public string VolumeText
        {
            get
            {
                // The placeholder is written into the field without a change notification. Once
                // read, the text therefore stays "N/A" after the volume leaves int.MinValue, until
                // VolumeText is set.
                if (VolumeValue == int.MinValue) _volumeText = "N/A";
                return _volumeText;
            }
            set
            {
                if (_volumeText != value)
                {
                    _volumeText = value;
                    RaisePropertyChanged(nameof(VolumeText));
                }
            }
        }

        public ConsoleLogVM ConsoleLog
        {
            get
            {
                return _consoleLog;
            }
            set
            {
                if (_consoleLog != value)
                {
                    _consoleLog = value;
                    RaisePropertyChanged(nameof(ConsoleLog));
                }
            }
        }

        /// <summary>
        /// LOG紀錄
        /// </summary>
        public List<string> LogList { get; set; }

        /// <summary>
        /// 送出電源開啟指令
        /// </summary>
        public Task<JsonRpcResponseModel> SendPowerOn()
        {
            // Each single-step Send method forwards one literal command string to the parent and
            // returns its task unchanged; a null ParentDevice throws here before any task exists.
            var _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0000 1");
            return _result;
        }
        /// <summary>
        /// 送出電源關閉指令
        /// </summary>
        public Task<JsonRpcResponseModel> SendPowerOff()
        {
            var _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0000 0");
            return _result;
        }
        public Task<JsonRpcResponseModel> SendPowerRestart()
        {
            // Same power command with a third argument value, used for restart.
            var _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0000 3");
            return _result;
        }
        /// <summary>
        /// 送出畫面消隱開啟指令
        /// </summary>
        public Task<JsonRpcResponseModel> SendAVMuteOn()
        {
            Task<JsonRpcResponseModel> _result = null;
            // Only MivatixProjectorRS232 takes the single-command path; every other DeviceType
            // value takes the two-command path.
            if (DeviceType != DeviceType.MivatixProjectorRS232)
            {
                 _result = Task.Run(() =>
                {
                    // For non-Mivatix types, picture mute is two commands. Each is awaited before
                    // the next is sent, so they reach the link in order. Task.Run unwraps the
                    // returned task, so the caller gets the response to the second command.
                    var _task1 = _parentDevice.SendSubDeviceRS232RawCommand($"~0013 1");
                    // If the first command faults, Wait throws an AggregateException, the second
                    // command is never sent, and the returned task faults.
                    _task1.Wait();
                    var _task2 = _parentDevice.SendSubDeviceRS232RawCommand($"~0080 1");
                    _task2.Wait();
                    return _task2;
                });                
            }
            else
            {
                // Mivatix projectors take a single picture mute code instead of the two-step
                // sequence.
                _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0002 1");
            }
            return _result;
        }
        /// <summary>
        /// 送出畫面消隱關閉指令
        /// </summary>
        public Task<JsonRpcResponseModel> SendAVMuteOff()
        {
            Task<JsonRpcResponseModel> _result = null;
            if (DeviceType != DeviceType.MivatixProjectorRS232)
            {
                 // Same ordering as SendAVMuteOn with argument 0; the caller gets only the second
                 // command's response, and the first reply is discarded.
                 _result = Task.Run(() =>
                 {
                     var _task1 = _parentDevice.SendSubDeviceRS232RawCommand($"~0013 0");
                     _task1.Wait();
                     var _task2 = _parentDevice.SendSubDeviceRS232RawCommand($"~0080 0");
                     _task2.Wait();
                     return _task2;
                 });                         
            }
            else
            {
                // Single-command path for MivatixProjectorRS232, mirroring SendAVMuteOn with
                // argument 0.
                _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0002 0");
            }
            return _result;
        }
        /// <summary>
        /// 送出聲音消隱開啟指令
        /// </summary>
        public Task<JsonRpcResponseModel> SendAudioMuteOn()
        {
            Task<JsonRpcResponseModel> _result = null;
            if (DeviceType != DeviceType.MivatixProjectorRS232)
            {
                 // On non-Mivatix types this is the same command as the second step of the picture
                 // mute sequence, so picture mute on those types also sends it.
                 _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0080 1");
            }
            else
            {
                 _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0003 1");
            }
            return _result;
        }
        /// <summary>
        /// 送出聲音消隱關閉指令
        /// </summary>
        public Task<JsonRpcResponseModel> SendAudioMuteOff()
        {
            Task<JsonRpcResponseModel> _result = null;
            if (DeviceType != DeviceType.MivatixProjectorRS232)
            {
                 // Mirrors SendAudioMuteOn with argument 0.
                 _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0080 0");
            }
            else
            {
                 _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0003 0");
            }
            return _result;
        }
        /// <summary>
        /// 送出聲音調整指令
        /// </summary>
        public Task<JsonRpcResponseModel> SendChangeVolume(int value)
        {
            // The value is formatted as decimal with no range check; for example, 25 sends "~0081
            // 25" and -5 sends "~0081 -5".
            var _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0081 {value}");
            return _result;
        }
        /// <summary>
        /// 送出訊息顯示
        /// </summary>
        public Task<JsonRpcResponseModel> SendMessageSend(string msg)
        {
            // The message is appended as is after the fixed prefix and its space; a null msg sends
            // only the prefix.
            var _result = _parentDevice.SendSubDeviceRS232RawCommand($"~00210 " + msg);
            return _result;
        }
        /// <summary>
        /// 送出輸入來源調整指令
        /// </summary>
        public Task<JsonRpcResponseModel> SendChangeInputSource(int writeNum)
        {
            // writeNum is sent in decimal unchanged, and this method does not update
            // InputSourceReadNumber.
            var _result = _parentDevice.SendSubDeviceRS232RawCommand($"~0012 {writeNum}");
            return _result;
        }

        /// <summary>
        /// 送出清除訊息指令
        /// </summary>
        /// <returns></returns>
        public Task<JsonRpcResponseModel> SendMessageClear()
        {
            // Runs on a pool thread because it must block for the query reply before choosing the
            // follow-up command. Task.Run unwraps the returned inner task, so callers receive the
            // second command's response.
            var _result = Task.Run(() => {
                Task<JsonRpcResponseModel> _cm = null;
                var _state = "";
                var _backMsg = "";
                //查詢顯示開關
                var _msgState = _parentDevice.SendSubDeviceRS232RawCommand($"~00150 3");
                _msgState.Wait();
                // Reads the "result" field of the query's reply; a faulted query makes Wait throw,
                // which faults the returned task before any second command is sent.
                _state = _msgState.Result.TryGetResultValue("result");
                // Only these four exact, case-sensitive reply strings select "~00140 74"; any
                // other reply value falls to the default and sends "~00140 20".
                switch (_state)
                {
                    case "OKDAZUTNZT":
                    case "OKDAZUTNZTST":
                    case "OKDAZULNZT":
                    case "OKDAZULNZTST":
                        _backMsg = "~00140 74"; //輸出訊息清除變成關 02240
                        break;
                    default:
                        _backMsg = "~00140 20"; //輸出訊息清除變成開 02220
                        break;
                }
                //04240空白04220 告示牌功能 -> DA 54 4E 54 = A, B, D, E
                _cm = _parentDevice.SendSubDeviceRS232RawCommand(_backMsg);
                return _cm;
            });
            
            return _result;
        }

        /// <summary>
        /// 發送額外指令
        /// </summary>
        /// <param name="cmdStr"></param>
        public Task<JsonRpcResponseModel> SendCommand(string cmdStr)
        {
            // No prefix or formatting is added here, unlike the other Send methods.
            var _result = _parentDevice.SendSubDeviceRS232RawCommand(cmdStr);
            return _result;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // The field already defaults to false and no parent is set yet, so this set is a
            // no-op.
            IsLinkageControl = false;
            PortConnectStatus = PortConnectStates.Unavailable;
            // int.MinValue differs from the default 0, so these sets do raise notifications and
            // put BaudRateText and VolumeText into "N/A".
            BaudRate = int.MinValue;
            PowerStatus = PowerStates.Unavailable;
            MuteStatus = MuteStates.Unavailable;
            InputSourceReadNumber = int.MinValue;
            VolumeValue = int.MinValue;
            // Each instance gets fresh collections, so log entries are not shared between sub
            // devices.
            LogList = new List<string>();
            ConsoleLog = new ConsoleLogVM();
        }

        public OCHubSubDeviceVM()
        {
            // All placeholder state is set here, but ParentDevice stays null until it is assigned,
            // so it must be set before any Send method is used.
            Init();
        }
    }
}
