/*
 * Keeps a device view model in step with two remote links: a PJLink connection, whose events drive
 * timers, status polling and response parsing, and a JSON-RPC link to a hub, whose serial-attached
 * sub-device is polled by a background loop. On the PJLink side, a successful connect starts a
 * self-rearming status timer, and a failed connect or a disconnect arms a shared reconnect timer.
 * Each PJLink response is routed by its command body to a parser that sets Status and the mute,
 * lamp and fan properties. The Power parser writes Status, and the mute, lamp and error parsers
 * read it to decide whether to show unavailable values. On the hub side, each query blocks on its
 * task, stores its result in _ochubSubDevice and returns it; StartMonitorSubDevice calls them in a
 * fixed order, and StopMonitorSubDevice ends the loop by bumping a shared token.
 */
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace lanlaLia.ViewModel
{
    public partial class DeviceVM : ViewModelBase, IProjItemViewModel
    {
        /// <summary>
        /// Runs when a PJLink connect attempt finishes. Success clears the network error image and
        /// starts status polling at once (due time 0); any other code shows the offline state and
        /// schedules one reconnect attempt 6 seconds later.
        /// </summary>
        private void On_PJLinkCtrl_Connected(PJLinkCtrl sender, PJLinkEnumConnectionCode code)
        {
            BroadcastMsg("MONITOR", "PJLinkConnected", "Connect result:" + code.ToString());

            // Recomputed on every connect result, so a later success or a different failure clears
            // a previous password error.
            IsPJLinkPasswordError = code == PJLinkEnumConnectionCode.PasswordError;

            if (code == PJLinkEnumConnectionCode.Success)
            {
                NetworkErrorImage = "";
                UpdateAllErrorImage();

                // One-shot timer: the period is Infinite, and On_PJLinkGetStatus_Timeup re-arms it
                // at the end of each round, so polling repeats every 6 seconds without overlapping
                // ticks.
                _pjlinkGetStatusTimer = new Timer(On_PJLinkGetStatus_Timeup, null, 0, Timeout.Infinite);
            }
            else
            {
                UpdateUIOffLineStatus();

                // The reconnect timer is created once and reused; later failures only re-arm it
                // with Change, which also pushes any pending attempt back to 6 seconds from now.
                if (_pjlinkReConnectTimer == null)
                    _pjlinkReConnectTimer = new Timer(On_PJLinkReConnect_Timeup, null, 6000, Timeout.Infinite);
                else
                    _pjlinkReConnectTimer.Change(6000, Timeout.Infinite);
            }
        }
             

        /// <summary>
        /// Shows the offline state, halts status polling and schedules a reconnect in 6 seconds,
        /// reusing the same timer as a failed connect.
        /// </summary>
        private void On_PJLinkCtrl_Disconnected(PJLinkCtrl sender, PJLinkEnumConnectionCode code)
        {
            BroadcastMsg("MONITOR", "PJLinkDisconnected", "Disconnected result:" + code.ToString());

            UpdateUIOffLineStatus();

            // Null-conditional because a disconnect can arrive before any successful connect has
            // created the polling timer.
            _pjlinkGetStatusTimer?.Change(Timeout.Infinite, Timeout.Infinite);

            if (_pjlinkReConnectTimer == null)
                _pjlinkReConnectTimer = new Timer(On_PJLinkReConnect_Timeup, null, 6000, Timeout.Infinite);
            else
                _pjlinkReConnectTimer.Change(6000, Timeout.Infinite);
        }

        /// <summary>
        /// Echoes each outgoing PJLink command line to the monitor channel with carriage returns
        /// removed.
        /// </summary>
        private void On_PJLinkCtrl_PreviewSendCommand(PJLinkCtrl sender, PJLinkCommand cmd)
        {
            BroadcastMsg("MONITOR", "PJLinkPreviewSendCommand", "Send:" + cmd.CommandLine.Replace("\r", ""));
        }

        /// <summary>
        /// Fired by the reconnect timer on a thread-pool thread; nothing happens when the
        /// controller is gone or is already connected again. 4352 is the standard PJLink TCP port.
        /// </summary>
        private void On_PJLinkReConnect_Timeup(object state)
        {
            if (_pjlinkCtrl == null)
                return;

            if (!_pjlinkCtrl.IsConnected)
                _pjlinkCtrl.BeginConnect(IpAddress, PJLinkPassword, 4352, 2000);
        }

        /// <summary>
        /// Handles every PJLink response. The request's Tag, set by whoever sent the command,
        /// decides whether the exchange is logged as a menu action or only echoed to the monitor
        /// channel. The response code then chooses between flagging a network error and dispatching
        /// to a parser by command body.
        /// </summary>
        private void On_PJLinkCtrl_CommandResponseReceived(PJLinkCtrl sender, PJLinkResponse resp)
        {
            string method = resp.RequestCommand.Tag;
            CommandFromEnumerator.TypeEnum cmdFrom = CommandFromEnumerator.ParseTypeEnum(method);

            if (cmdFrom == CommandFromEnumerator.TypeEnum.Menu)
            {
                // Menu-originated responses are broadcast on the method's own channel, added to
                // the device history and stored with send and receive times. The last character of
                // the response line is dropped before display.
                BroadcastMsg(method, "RECV", resp.ResponseLine.Remove(resp.ResponseLine.Length - 1) ?? "");
                this.AddHistory(resp.ResponseLine.Remove(resp.ResponseLine.Length - 1));
                // recvSuccess is true only for a Success response code; every other code,
                // including Timeout, records false.
                bool? recvSuccess = resp.ResponseCode == PJLinkEnumResponseCode.Success;
                HistoryManager.InsertHistory(method, this,
                                      resp.RequestCommand.CommandLine,
                                      resp.RequestCommand.SendDateTime,
                                      resp.RecvDateTime,
                                      recvSuccess);
            }
            else
            {
                // Responses with any other tag go only to the monitor channel, and only when a
                // response line exists.
                if (resp.ResponseLine != null)
                    BroadcastMsg("MONITOR", "PJLinkCommandResponseReceived", $"RECV:{resp.ResponseLine.Replace("\r", "")}");
            }

            // Recomputed on every response, so the first response that is not a password error
            // clears the flag again.
            IsPJLinkPasswordError = resp.ResponseCode == PJLinkEnumResponseCode.PasswordError;
            
            // Timeout and Unknown are treated as a lost link and set the unlinked icon. Any other
            // code, including failures such as PasswordError, clears that icon and is still passed
            // to the parsers, which check for Success themselves.
            if (resp.ResponseCode == PJLinkEnumResponseCode.Timeout ||
                resp.ResponseCode == PJLinkEnumResponseCode.Unknown)
            {
                BroadcastMsg("MONITOR", "PJLinkCommandResponseReceived", $"RECV code:{resp.ResponseCode.ToString()} {resp.ResponseLine.Replace("\r", "")}");
                NetworkErrorImage = "LAN_icon_23/ic_unlinked_errorlist.svg";
            }
            else 
            {
                NetworkErrorImage = "";

                // Maps the response's command body string to an enum. Bodies that have no case, or
                // an empty case, are accepted and ignored.
                var cmdBody = PJLinkEnumParser.ParseCommandBody(resp.CommandBodyString);

                switch (cmdBody)
                {
                    case PJLinkEnumCommandBody.Unknown:
                    default:
                        break;
                    case PJLinkEnumCommandBody.Power:
                        ParseCommandPowerResponse(resp);
                    break;

                    case PJLinkEnumCommandBody.InputSwitch:
                        break;

                    case PJLinkEnumCommandBody.Mute:
                        ParseCommandMuteResponse(resp);
                    break;
                    case PJLinkEnumCommandBody.ErrorStatus:
                        ParseCommandErrorStatus(resp);
                    break;

                    case PJLinkEnumCommandBody.LampLightingHour:
                        ParseCommandLamp(resp);
                    break;

                    case PJLinkEnumCommandBody.InputTogglingList:
                        break;

                    case PJLinkEnumCommandBody.DeviceName:
                        ParseCommandDeviceName(resp);
                    break;

                    case PJLinkEnumCommandBody.ManufactureName:
                        ParseCommandManufactureName(resp);
                    break;

                    case PJLinkEnumCommandBody.ProductName:
                        ParseCommandProductName(resp);
                    break;

                    case PJLinkEnumCommandBody.OtherInformation:
                        ParseCommandOtherInformation(resp);
                    break;

                    case PJLinkEnumCommandBody.ClassInformation:
                        ParseCommandClassName(resp);
                    break;

                    case PJLinkEnumCommandBody.SerialNumber:
                        break;

                    case PJLinkEnumCommandBody.SoftwareVersion:
                        break;

                    case PJLinkEnumCommandBody.InputTerminalName:
                        break;

                    case PJLinkEnumCommandBody.InputResolution:
                        break;

                    case PJLinkEnumCommandBody.RecommendResolution:
                        break;

                    case PJLinkEnumCommandBody.FilterUsageTime:
                        break;

                    case PJLinkEnumCommandBody.LampReplacementModelNumber:
                        break;

                    case PJLinkEnumCommandBody.FilterReplacementModelNumber:
                        break;

                    case PJLinkEnumCommandBody.SpeakerVolume:
                        break;

                    case PJLinkEnumCommandBody.MicrophoneVolume:
                        break;

                    case PJLinkEnumCommandBody.Freeze:
                        break;

                    case PJLinkEnumCommandBody.Search:
                        break;

                    case PJLinkEnumCommandBody.SearchRsponse:
                        break;
                }
            }
        }

        /// <summary>
        /// Polling round, run on a thread-pool timer thread. It sends the four status queries
        /// tagged "Timer", so On_PJLinkCtrl_CommandResponseReceived can tell them apart from menu
        /// commands, then re-arms the timer.
        /// </summary>
        private void On_PJLinkGetStatus_Timeup(object state)
        {
            _pjlinkCtrl.GetPowerStatus("Timer", 2000);
            _pjlinkCtrl.GetMute("Timer", 2000);
            _pjlinkCtrl.GetLampStatus("Timer", 2000);
            _pjlinkCtrl.GetErrorStatus("Timer", 2000);            

            // Re-arming last means the next round is scheduled only after this one has issued all
            // its requests.
            _pjlinkGetStatusTimer.Change(6000, Timeout.Infinite);
        }

        /// <summary>
        /// Turns a lamp status response into the runtime text and the lamp state. When Status is 0
        /// or 5, the lamp is shown grey and unavailable whatever the reply says; a non-Success
        /// response changes nothing.
        /// </summary>
        private void ParseCommandLamp(PJLinkResponse resp)
        {
            if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
            {
                if (Status == 0 || Status == 5)
                {
                    LampImage = "LAN_icon_23/ic_gray_01.svg";
                    Lamp1Runtime = "N/A";
                    LampState = StateEnum.ErrorStates.Unavailable;
                }
                else
                {
                    // The parameter is read as space-separated pairs of hour count and flag, one
                    // pair per lamp. Lamp1RuntimeHour takes each pair's hours until the loop
                    // stops, at the first pair whose flag is "1" or at the first pair if
                    // Lamp1Runtime is still empty. Example: "1200 1 300 0" stops on the first
                    // pair, giving Lamp1RuntimeHour 1200 and "1,200 hrs" where the culture groups
                    // digits with commas.
                    string[] array = resp.ResponseParameter.Split(new char[] { ' ' });
                    for (int i = 0; i < array.Length; i += 2)
                    {
                        string lamp_hour = array[i];
                        string lamp_status = array[i + 1];
                        int lamp_hours = int.Parse(lamp_hour);

                        Lamp1RuntimeHour = lamp_hours;

                        if (lamp_status == "1" || Lamp1Runtime == "")
                        {
                            Lamp1Runtime = $"{lamp_hours:n0}" + " hrs";

                            // Only raises NoError to Warning when the hours exceed the reminder
                            // setting; a lamp already in Warning or Error keeps its state, and
                            // nothing here lowers it back.
                            if (lamp_hours > SettingsManager.Instance.RuntimeReminder
                                && LampState == StateEnum.ErrorStates.NoError)
                            {
                                LampState = StateEnum.ErrorStates.Warning;
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
            }
        }

        private void ParseCommandManufactureName(PJLinkResponse resp)
        {
            if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
            {
            }
            else
            {
            }
        }

        private void ParseCommandClassName(PJLinkResponse resp)
        {
            if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
            {
            }
            else
            {
            }
        }

        private void ParseCommandOtherInformation(PJLinkResponse resp)
        {
            if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
            {
            }
            else
            {
            }
        }

        private void ParseCommandProductName(PJLinkResponse resp)
        {
            if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
            {
            }
            else
            {
            }
        }

        private void ParseCommandDeviceName(PJLinkResponse resp)
        {
            if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
            {
            }
            else
            {
            }

        }

        /// <summary>
        /// Handles mute replies. An "OK" parameter acknowledges a set command, so the current mute
        /// state is queried again with an empty tag instead of being parsed; any other parameter is
        /// a two-character state code.
        /// </summary>
        private void ParseCommandMuteResponse(PJLinkResponse resp)
        {
            if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
            {
                if (resp.ResponseParameter == "OK")
                {
                    _pjlinkCtrl.GetMute("", 2000);
                }
                else
                {
                    // Status 0 or 5 overrides whatever code came back, giving N/A and Unavailable.
                    if (Status == 0 || Status == 5)
                    {
                        MuteStatus = "N/A";

                        MuteState = StateEnum.MuteStates.Unavailable;
                    }
                    else switch (resp.ResponseParameter)
                    {
                        // Codes map as written: 11 is video mute, 21 audio mute and 31 AV mute. 10
                        // and 30 give AVmuteOff while 20 gives Unavailable, and all three show
                        // "OFF". A code not listed leaves both properties unchanged.
                        case "11":
                            MuteStatus = "Video mute";
                            MuteState = StateEnum.MuteStates.VmuteOn;
                            break;

                        case "10":
                            MuteStatus = "OFF";
                            MuteState = StateEnum.MuteStates.AVmuteOff;
                            break;

                        case "21":
                            MuteStatus = "Audio mute";
                            MuteState = StateEnum.MuteStates.AmuteOn;
                            break;

                        case "20":
                            MuteStatus = "OFF";
                            MuteState = StateEnum.MuteStates.Unavailable;
                            break;

                        case "31":
                            MuteStatus = "AV mute";
                            MuteState = StateEnum.MuteStates.AVmuteOn;
                            break;

                        case "30":
                            MuteStatus = "OFF";
                            MuteState = StateEnum.MuteStates.AVmuteOff;
                            break;
                    }
                }
            }
            else
            {
                // Any non-Success response code marks the mute state as Failure.
                MuteStatus = "N/A";
                MuteState = StateEnum.MuteStates.Failure;
            }
        }

        /// <summary>
        /// An "OK" parameter acknowledges a power command and changes nothing. Values 0 to 3 are
        /// copied into Status, and any other number or a non-numeric parameter leaves Status as it
        /// was. The mute, lamp and error parsers test this Status against 0 and 5.
        /// </summary>
        private void ParseCommandPowerResponse(PJLinkResponse resp)
        {
            if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
            {
                if (resp.ResponseParameter == "OK")
                {
                }
                else
                {
                    if (int.TryParse(resp.ResponseParameter, out int powerState))
                    {
                        switch (powerState)
                        {
                            case 0:
                                Status = 0;
                                break;

                            case 1:
                                Status = 1;
                                break;

                            case 2:
                                Status = 2;
                                break;

                            case 3:
                                Status = 3;
                                break;
                        }
                    }
                    else
                    { 
                    }
                }
            }
            else
            {
            }
        }
        
        /// <summary>
        /// Reads the error status reply as one character per category, by position: index 0 is fan,
        /// 1 lamp, 2 temperature, then cover, filter and other. Example: "010000" gives fan "0",
        /// lamp "1" and temperature "0". The Substring calls need at least six characters in the
        /// parameter.
        /// </summary>
        private void ParseCommandErrorStatus(PJLinkResponse resp)
        {
            if (resp.ResponseCode == PJLinkEnumResponseCode.Success)
            {
                string fanError;
                string lampError;
                string temperatureError;
                string coverError;
                string filterError;
                string otherError;

                // Status 0 or 5 greys out the fan, lamp and temperature icons and marks all three
                // states Unavailable without reading the reply.
                if (Status == 0 || Status == 5)
                {
                    FanImage = "LAN_icon_23/ic_gray_01.svg";
                    LampImage = "LAN_icon_23/ic_gray_01.svg";
                    TempImage = "LAN_icon_23/ic_gray_01.svg";

                    TemperatureState
                        = FanState 
                        = LampState
                        = StateEnum.ErrorStates.Unavailable;
                }
                else
                {
                    fanError = resp.ResponseParameter.Substring(0, 1);
                    lampError = resp.ResponseParameter.Substring(1, 1);
                    temperatureError = resp.ResponseParameter.Substring(2, 1);
                    coverError = resp.ResponseParameter.Substring(3, 1);
                    filterError = resp.ResponseParameter.Substring(4, 1);
                    otherError = resp.ResponseParameter.Substring(5, 1);

                    // Only the first three flags feed the per-part updates, and
                    // UpdateAllErrorImage runs last, after all three parts have been updated.
                    UpdateFanStatus(fanError);
                    UpdateLampStatus(lampError);
                    UpdateTemperatureStatus(temperatureError);
                    UpdateAllErrorImage();
                }
            }
            else
            {
            }
        }

        /// <summary>
        /// Maps one fan flag character to an icon, an error icon and a state. "0" gives green with
        /// no error icon and NoError, "1" gives orange with no error icon and Warning, and anything
        /// else, such as "2" or an unexpected character, gives red with the red error icon and
        /// Error. All three properties are assigned together at the end, so they always come from
        /// the same branch.
        /// </summary>
        private void UpdateFanStatus(string fanError)
        {
            string errorImage  = "";
            string fanImage    = "";
            StateEnum.ErrorStates errorState = StateEnum.ErrorStates.Unavailable;

            if (fanError == "0")
            {
                errorImage = "";
                fanImage = "LAN_icon_23/ic_green_01.svg";
                errorState = StateEnum.ErrorStates.NoError;
            }
            else if (fanError == "1")
            {
                errorImage = "";
                fanImage = "LAN_icon_23/ic_orange_01.svg";
                errorState = StateEnum.ErrorStates.Warning;
            }
            else
            {
                errorImage = "LAN_icon_23/ic_red_01.svg";
                fanImage = "LAN_icon_23/ic_red_01.svg";
                errorState = StateEnum.ErrorStates.Error;
            }

            FanErrorImage = errorImage;
            FanImage = fanImage;
            FanState = errorState;
        }

        #region IsOCHubControl

        /// <summary>
        /// Asks the hub whether the serial port to the sub-device is connected, blocking the
        /// calling thread until the JSON-RPC task finishes. "1" gives Connected and "0" gives
        /// NotConnected; a null response, a non-Success code or any other result leaves
        /// Unavailable, which is still written to _ochubSubDevice.
        /// </summary>
        public StateEnum.PortConnectStates GetSubDevicePortConnectState()
        {
            StateEnum.PortConnectStates portConnectState = StateEnum.PortConnectStates.Unavailable;

            var task = _jsonRpcCtrl.GetIsConnected();
            task.Wait();
            JsonRpcResponseModel resp = task.Result;

            if (resp == null)
            {
                _ochubSubDevice.PortConnectStatus = portConnectState;
                return portConnectState;
            }

            string result = resp.TryGetResultValue("result");
            LogWriteLine("GetSubDevicePortConnectState", "RECV:" + resp.RawString, CommandFromEnumerator.TypeEnum.Monitor);

            if (resp.Code == JsonRpcEnumConnectionCode.Success)
            {
                switch (result)
                {
                    case "1":
                        portConnectState = StateEnum.PortConnectStates.Connected;
                        break;

                    case "0":
                        portConnectState = StateEnum.PortConnectStates.NotConnected;
                        break;
                }
            }

            _ochubSubDevice.PortConnectStatus = portConnectState;
            return portConnectState;
        }

        /// <summary>
        /// Reads the sub-device baud rate from the hub, blocking until the reply arrives.
        /// int.MinValue marks no value and is stored for a null response or a result that does not
        /// parse, while a result of "9600" stores 9600.
        /// </summary>
        public int GetSubDeviceBaudRate()
        {
            int baudRate = int.MinValue;

            var task = _jsonRpcCtrl.GetBaudRate();
            task.Wait();
            JsonRpcResponseModel resp = task.Result;

            if (resp == null)
            {
                _ochubSubDevice.BaudRate = baudRate;
                return baudRate;
            }

            string result = resp.TryGetResultValue("result");
            LogWriteLine("GetSubDeviceBaudRate", "RECV:" + resp.RawString, CommandFromEnumerator.TypeEnum.Monitor);

            baudRate = int.TryParse(result, out int parsedBaudRate) ? parsedBaudRate : int.MinValue;

            _ochubSubDevice.BaudRate = baudRate;
            return baudRate;
        }

        /// <summary>
        /// Sends a raw serial query through the hub and maps the reply: "OK1" gives On, "OK0" gives
        /// Off, and any other reply leaves Unavailable. The monitor loop uses the returned state to
        /// choose between a full poll and a short one.
        /// </summary>
        public StateEnum.PowerStates GetSubDevicePowerState()
        {
            StateEnum.PowerStates powerState = StateEnum.PowerStates.Unavailable;

            var task = _jsonRpcCtrl.SendRS232RawCommand("~00124 1", IsOCHubLinkageControlText);
            task.Wait();
            JsonRpcResponseModel resp = task.Result;

            string result = resp.TryGetResultValue("result");
            LogWriteLine("GetSubDevicePowerState", "RECV:" + result, CommandFromEnumerator.TypeEnum.Monitor);

            if (result == "OK1")
                powerState = StateEnum.PowerStates.On;
            else if (result == "OK0")
                powerState = StateEnum.PowerStates.Off;
            else if (resp.Code != JsonRpcEnumConnectionCode.Success)
                powerState = StateEnum.PowerStates.Unavailable;

            _ochubSubDevice.PowerStatus = powerState;
            return powerState;
        }

        /// <summary>
        /// Makes sure the hub port is in mode 2 before polling. A status result of "2" is ready at
        /// once; any other result sends the auto command with 2 and counts as ready only when that
        /// reply's result is "P". A null status response returns false without sending anything.
        /// </summary>
        public bool AssertPortMode()
        {
            bool isPortModeReady = false;

            var task = _jsonRpcCtrl.GetPortStatus();
            task.Wait();
            JsonRpcResponseModel resp = task.Result;

            if (resp == null)
                return false;

            string result = resp.TryGetResultValue("result");

            if (result != "2")
            {
                var autoTask = _jsonRpcCtrl.SendPortAutoCommand(2);
                autoTask.Wait();
                JsonRpcResponseModel autoResp = autoTask.Result;

                if (autoResp.TryGetResultValue("result") == "P")
                    isPortModeReady = true;
            }
            else
            {
                isPortModeReady = true;
            }

            return isPortModeReady;
        }

        /// <summary>
        /// Queries the sub-device type and maps the replies "OK1" to "OK5" to device types. Any
        /// other reply, including a failed exchange, falls back to MivatixProjectorRS232. The type
        /// is stored before it is logged.
        /// </summary>
        public DeviceTypeEnum.DeviceType GetSubDeviceType()
        {
            DeviceTypeEnum.DeviceType deviceType = DeviceTypeEnum.DeviceType.Unknown;

            var task = _jsonRpcCtrl.SendRS232RawCommand("~00149 1", IsOCHubLinkageControlText);
            task.Wait();
            JsonRpcResponseModel resp = task.Result;

            string result = resp.TryGetResultValue("result");

            if (result == "OK3")
                deviceType = DeviceTypeEnum.DeviceType.MivatixAIOLEDRS232;
            else if (result == "OK2")
                deviceType = DeviceTypeEnum.DeviceType.MivatixIFPRS232;
            else if (result == "OK4")
                deviceType = DeviceTypeEnum.DeviceType.MivatixFPRS232;
            else if (result == "OK1")
                deviceType = DeviceTypeEnum.DeviceType.MivatixProjectorRS232;
            else if (result == "OK5")
                deviceType = DeviceTypeEnum.DeviceType.MivatixCtrlHub;
            else
                deviceType = DeviceTypeEnum.DeviceType.MivatixProjectorRS232;

            _ochubSubDevice.DeviceType = deviceType;
            LogWriteLine("GetSubDeviceType", "RECV:" + deviceType.ToString(), CommandFromEnumerator.TypeEnum.Monitor);
            return deviceType;
        }

        /// <summary>
        /// Works out the mute state with up to three serial queries, stopping as soon as the answer
        /// is known. The setMuteState lambda writes the captured local, stores it and logs it, so
        /// every exit path records the state exactly once.
        /// </summary>
        public StateEnum.MuteStates GetSubDeviceMuteState()
        {
            StateEnum.MuteStates muteState = StateEnum.MuteStates.Unavailable;

            Action<StateEnum.MuteStates> setMuteState = state =>
            {
                muteState = state;
                _ochubSubDevice.MuteStatus = muteState;
                LogWriteLine("GetSubDeviceMuteState", "RECV:" + muteState.ToString(), CommandFromEnumerator.TypeEnum.Monitor);
            };

            var avMuteTask = _jsonRpcCtrl.SendRS232RawCommand("~00355 1", IsOCHubLinkageControlText);
            avMuteTask.Wait();
            string avMute = avMuteTask.Result.TryGetResultValue("result");

            // "OK1" on the first query is taken as AV mute on, and no further query is sent.
            if (avMute == "OK1")
            {
                setMuteState(StateEnum.MuteStates.AVmuteOn);
                return muteState;
            }

            // Second query. With the first reply "OK0", "OK1" here means audio only and "OK0"
            // means nothing is muted; each case ends after two queries.
            var audioMuteTask = _jsonRpcCtrl.SendRS232RawCommand("~00356 1", IsOCHubLinkageControlText);
            audioMuteTask.Wait();
            string audioMute = audioMuteTask.Result.TryGetResultValue("result");

            if (avMute == "OK0" && audioMute == "OK1")
            {
                setMuteState(StateEnum.MuteStates.AmuteOn);
                return muteState;
            }

            if (avMute == "OK0" && audioMute == "OK0")
            {
                setMuteState(StateEnum.MuteStates.AVmuteOff);
                return muteState;
            }

            // Third query, reached when the first two replies do not settle the state. Traces:
            // first "OK0", second an error and third "OK1" gives VmuteOn; first an error, second
            // "OK1" and third "OK1" gives AVmuteOn. If no reply is "OK0" or "OK1", the result is
            // Unavailable.
            var videoMuteTask = _jsonRpcCtrl.SendRS232RawCommand("~00363 1", IsOCHubLinkageControlText);
            videoMuteTask.Wait();
            string videoMute = videoMuteTask.Result.TryGetResultValue("result");

            if (avMute == "OK0" && videoMute == "OK1")
                setMuteState(StateEnum.MuteStates.VmuteOn);
            else if (avMute == "OK0" && videoMute == "OK0")
                setMuteState(StateEnum.MuteStates.AVmuteOff);
            else if (audioMute == "OK1" && videoMute == "OK1")
                setMuteState(StateEnum.MuteStates.AVmuteOn);
            else if (audioMute == "OK1" && videoMute == "OK0")
                setMuteState(StateEnum.MuteStates.AmuteOn);
            else if (audioMute == "OK0" && videoMute == "OK1")
                setMuteState(StateEnum.MuteStates.VmuteOn);
            else if (audioMute == "OK0" && videoMute == "OK0")
                setMuteState(StateEnum.MuteStates.AVmuteOff);
            else if (videoMute == "OK1")
                setMuteState(StateEnum.MuteStates.VmuteOn);
            else if (videoMute == "OK0")
                setMuteState(StateEnum.MuteStates.AVmuteOff);
            else
                setMuteState(StateEnum.MuteStates.Unavailable);

            return muteState;
        }

        /// <summary>
        /// Reads the input source through the hub. "OK" is stripped from the reply and the rest is
        /// used twice: converted to a display string for the return value, and parsed as an integer
        /// for InputSourceReadNumber, with int.MinValue when it is not numeric. Example: "OK3"
        /// stores 3.
        /// </summary>
        public string GetSubDeviceInputSource()
        {
            string inputSource = InputSourceEnumerator.GetString(InputSourceEnum.Unknown);

            var task = _jsonRpcCtrl.SendRS232RawCommand("~00121 1", IsOCHubLinkageControlText);
            task.Wait();
            JsonRpcResponseModel resp = task.Result;

            string result = resp.TryGetResultValue("result");
            result = result.Replace("OK", "");

            inputSource = InputSourceEnumerator.GetString(InputSourceEnumerator.ConvertReadNumber(result));

            if (!int.TryParse(result, out int readNumber))
                readNumber = int.MinValue;

            _ochubSubDevice.InputSourceReadNumber = readNumber;
            LogWriteLine("GetSubDeviceInputSource", "RECV:" + inputSource, CommandFromEnumerator.TypeEnum.Monitor);
            return inputSource;
        }

        /// <summary>
        /// Reads the volume the same way: "OK" is stripped and the remainder parsed, so "OK15"
        /// stores and returns 15, and a non-numeric reply gives int.MinValue.
        /// </summary>
        public int GetSubDeviceVolume()
        {
            int volume = int.MinValue;

            var task = _jsonRpcCtrl.SendRS232RawCommand("~00120 1", IsOCHubLinkageControlText);
            task.Wait();
            JsonRpcResponseModel resp = task.Result;

            string result = resp.TryGetResultValue("result");
            result = result.Replace("OK", "");

            if (!int.TryParse(result, out volume))
                volume = int.MinValue;

            _ochubSubDevice.VolumeValue = volume;
            return volume;
        }

        /// <summary>
        /// Starts the background poll of the hub sub-device. IsSubdeviceFirstPollingCompleted goes
        /// false here and true after the first round ends, or as soon as the loop gives up or skips
        /// polling.
        /// </summary>
        public void StartMonitorSubDevice()
        {
            // Only one monitor loop is started while the referenced task is still running.
            if (_subDeviceMonitorTask != null && !_subDeviceMonitorTask.IsCompleted)
                return;

            IsSubdeviceFirstPollingCompleted = false;

            _subDeviceMonitorTask = Task.Run(() =>
            {
                // The loop captures the token at its start and runs only while it still matches.
                // StopMonitorSubDevice increments the shared token, and the checks after every
                // blocking call let a stop take effect between queries instead of after a full
                // round.
                int monitorToken = SubDeviceMonitorToken;
                int pollingInterval = 12000;
                int portModeFailCount = 0;

                LogWriteLine("StartMonitorSubDevice", "Enter monitor loop", CommandFromEnumerator.TypeEnum.Monitor);

                while (monitorToken == SubDeviceMonitorToken)
                {
                    // Connects, or reconnects, when there is no controller, when the link is
                    // marked down or when the last attempt hit a password error. A failed connect
                    // ends the task for good; the loop starts again only through another
                    // StartMonitorSubDevice call.
                    if (_jsonRpcCtrl == null
                        || IsJsonRpcConnected == false
                        || IsJsonRpcPasswordError)
                    {
                        LogWriteLine("StartMonitorSubDevice", "Try connect.", CommandFromEnumerator.TypeEnum.Monitor);

                        var connectCode = ConnectJsonRpcAsync(DefaultJsonRPCHotLine).Result;
                        if (connectCode != JsonRpcEnumConnectionCode.Success)
                        {
                            IsSubdeviceFirstPollingCompleted = true;
                            return;
                        }
                    }

                    bool isPortModeReady = AssertPortMode();
                    if (monitorToken != SubDeviceMonitorToken) break;

                    if (!isPortModeReady)
                    {
                        LogWriteLine("MonitorStatus", "Port mode not in mode 2, skip polling.", CommandFromEnumerator.TypeEnum.Monitor);
                        IsSubdeviceFirstPollingCompleted = true;
                        // SpinUntil with a condition that is never true acts as a plain delay of
                        // the full interval, and the stop token is not checked during the wait, so
                        // a stop can take that long to end the loop. Each failed port-mode check
                        // increments a counter; when it passes 1, the link is marked disconnected
                        // and the counter is reset, so the next round reconnects.
                        SpinWait.SpinUntil(() => false, pollingInterval);

                        portModeFailCount++;
                        if (portModeFailCount > 1)
                        {
                            IsJsonRpcConnected = false;
                            portModeFailCount = 0;
                        }
                        continue;
                    }

                    GetSubDevicePortConnectState();
                    if (monitorToken != SubDeviceMonitorToken) break;

                    GetSubDeviceBaudRate();
                    if (monitorToken != SubDeviceMonitorToken) break;

                    StateEnum.PowerStates powerState = GetSubDevicePowerState();
                    if (monitorToken != SubDeviceMonitorToken) break;

                    // A powered-on sub-device gets the full set of queries and a 6 second
                    // interval. Off, Unavailable and Failure reset the mute, input and volume
                    // values to their unavailable markers and poll every 12 seconds; any other
                    // power state keeps the previous interval.
                    if (powerState == StateEnum.PowerStates.On)
                    {
                        GetSubDeviceType();
                        if (monitorToken != SubDeviceMonitorToken) break;

                        GetSubDeviceMuteState();
                        if (monitorToken != SubDeviceMonitorToken) break;

                        GetSubDeviceInputSource();
                        if (monitorToken != SubDeviceMonitorToken) break;

                        GetSubDeviceVolume();
                        if (monitorToken != SubDeviceMonitorToken) break;

                        pollingInterval = 6000;
                    }
                    else if (powerState == StateEnum.PowerStates.Off
                        || powerState == StateEnum.PowerStates.Unavailable
                        || powerState == StateEnum.PowerStates.Failure)
                    {
                        _ochubSubDevice.MuteStatus = StateEnum.MuteStates.Unavailable;
                        _ochubSubDevice.InputSourceReadNumber = int.MinValue;
                        _ochubSubDevice.VolumeValue = int.MinValue;
                        pollingInterval = 12000;
                    }

                    IsSubdeviceFirstPollingCompleted = true;
                    SpinWait.SpinUntil(() => false, pollingInterval);
                }

                LogWriteLine("StartMonitorSubDevice", "Exit monitor loop", CommandFromEnumerator.TypeEnum.Monitor);
            });
        }

        /// <summary>
        /// Incrementing the token stops the running loop at its next check. Clearing the task
        /// reference lets StartMonitorSubDevice start a new loop right away, even while the old
        /// task is still finishing its current query or wait.
        /// </summary>
        public void StopMonitorSubDevice()
        {
            SubDeviceMonitorToken++;
            _subDeviceMonitorTask = null;
        }

        /// <summary>
        /// Sends a raw serial command from the thread pool, connecting first when needed. Task.Run
        /// unwraps the inner task returned by the lambda, so the returned task completes with the
        /// hub's response, not with the inner task.
        /// </summary>
        public Task<JsonRpcResponseModel> SendSubDeviceRS232RawCommand(string cmdStr)
        {
            Task<JsonRpcResponseModel> sendTask = Task.Run(() =>
            {
                if (_jsonRpcCtrl == null || IsJsonRpcConnected == false)
                {
                    ConnectJsonRpcAsync(DefaultJsonRPCHotLine).Wait();
                }

                return _jsonRpcCtrl.SendRS232RawCommand(cmdStr, IsOCHubLinkageControlText);
            });

            return sendTask;
        }

        private void SubDeviceMonitorStatus()
        {
        }

        /// <summary>
        /// Logs the outcome of a hub command under the menu type: "Recv:NULL" for no response, the
        /// raw reply on success, and otherwise only the response code.
        /// </summary>
        private void ParseOCHubResponse(string method, JsonRpcResponseModel resp)
        {
            if (resp == null)
            {
                LogWriteLine(method, "Recv:NULL", CommandFromEnumerator.TypeEnum.Menu);
            }
            else if (resp.Code == JsonRpcEnumConnectionCode.Success)
            {
                LogWriteLine(method, "Recv:" + resp.RawString, CommandFromEnumerator.TypeEnum.Menu);
            }
            else
            {
                LogWriteLine(method, $"Response:{resp.Code}", CommandFromEnumerator.TypeEnum.Menu);
            }
        }

        /// <summary>
        /// Returns the manual serial port settings from a JSON file whose name is resolved against
        /// the current working directory. A missing file is created with the defaults, which are
        /// also returned, while an existing file replaces the defaults entirely with its contents.
        /// An exception is logged and whatever outputData holds at that point is returned, so a
        /// read, write or parse failure yields the defaults.
        /// </summary>
        private OCHubPortManualModel GetPortManualSetting()
        {
            ///得到json格式的字串
            string fileName = "PortManualData.txt";
            string jsonString = "";
            OCHubPortManualModel outputData = new OCHubPortManualModel();

            // 初始化預設值 (確保總有一組值)
            outputData.BauRate = 9600;
            outputData.Data = 8;
            outputData.Flow = "No";
            outputData.Stop = 1;

            try
            {
                if (!File.Exists(fileName))
                {
                    /// 如果檔案不存在，創建文件並寫入預設數據
                    jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(outputData);
                    File.WriteAllText(fileName, jsonString);
                }
                else
                { 
                    /// 讀取文件內容
                    jsonString = File.ReadAllText(fileName);
                    /// 將 JSON 字符串解析為對象
                    outputData = Newtonsoft.Json.JsonConvert.DeserializeObject<OCHubPortManualModel>(jsonString);
                }
            }
            catch (Exception ex)
            {
                LogWriteLine("GetPortManualSetting", "Exception:" + ex.Message, CommandFromEnumerator.TypeEnum.Menu);
            }

            return outputData;
        }

        #endregion
    }
}
