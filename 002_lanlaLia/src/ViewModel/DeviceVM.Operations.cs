/*
 * Manages one device's life cycle and the commands sent to it. Reinit resets every displayed
 * status and helper object, then StartMonitor picks exactly one transport from the protocol flags:
 * PJLink, CGI, Calibre, Vioso, or otherwise a worker thread driven through tws. StopMonitor pauses
 * polling but keeps connections and objects alive for a later StartMonitor, while RemoveThread
 * closes them and nulls them so the next start rebuilds everything. Most command methods forward
 * to tws or the PJLink controller and need StartMonitor to have created them. The schedule and
 * group-tag methods keep ScheduleColle/ScheduleEnableColle and
 * _model.ScheduleList/ScheduleEnableList index-aligned, so entry i of each list refers to the same
 * schedule.
 */
using Newtonsoft.Json.Linq;
using lanlaLia.Common;
using lanlaLia.Enums;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace lanlaLia.ViewModel
{
    public partial class DeviceVM : ViewModelBase, IProjItemViewModel
    {
        /// <summary>
        /// Built on the first read and cached, so every binding shares one command instance;
        /// running it opens the broadcast text/image input.
        /// </summary>
        public CommandBase CmdH1000BroadcastTextImage
        {
            get
            {
                if (_cmdH1000BroadcastTextImage == null)
                    _cmdH1000BroadcastTextImage = new CommandBase(x => ShowBroadcastTextImageInput(), null);
                return _cmdH1000BroadcastTextImage;
            }
        }
        /// <summary>
        /// Callback that receives a command key and this device; ExecuteCommand does nothing while
        /// it is null and ignores the bool it returns.
        /// </summary>
        public Func<string, DeviceVM, bool> CommandAction { get; set; }

        private void ExecuteCommand(string cmdKey)
        {
            if (CommandAction != null)
                CommandAction(cmdKey, this);
        }

        /// <summary>
        /// Returns the view model to its not-yet-monitored state: status indicators go gray or
        /// "N/A", error and mute states become Unavailable, and the helper objects for active
        /// focus, OSD clone, scheduling and the OC hub sub-device are recreated; it finishes by
        /// re-applying group tags.
        /// </summary>
        public void Reinit()
        {
            this.Status = 5;
            this.IsErrorOccur = false;
            LampImage = "LAN_icon_23/ic_gray_01.svg";  // initial value should be false, lanlaLia get status then set Light if get something feedback.
            TempImage = "LAN_icon_23/ic_gray_01.svg";  // initial value should be false, lanlaLia get status then set Light if get something feedback.
            FanImage = "LAN_icon_23/ic_gray_01.svg";  // initial value should be false, lanlaLia get status then set Light if get something feedback.
            Lamp2Runtime = "";
            Lamp1Runtime = "";
            IsScheduled = Visibility.Hidden;
            IsErrorOccur = false;
            MuteStatus = "N/A";
            AmuteImage = "";
            VmuteImage = "";
            Temperature = "N/A";
            InputSource = "N/A";
            _lamp1str = "";
            _lamp2str = "";
            _tempstr = "";
            _sigstr = "";
            FanErrorImage = "";
            LampErrorImage = "";
            TempErrorImage = "";
            NetworkErrorImage = "";
            // The chained assignment sets all three error states to Unavailable.
            this.FanState = this.TemperatureState = this.LampState = StateEnum.ErrorStates.Unavailable;
            this.MuteState = StateEnum.MuteStates.Unavailable;
            _previousTime = DateTime.Now.AddMinutes(-1);
            // The command history starts empty again; AddHistory and GetHistory read this list.
            _history_cmd = new List<TimestampLog>();
            IsStop = true;

            // A password is decrypted only when a stored encrypted value exists; otherwise the
            // current PJLinkPassword or JsonRpcPassword is left as it is.
            if (_model.PJLinkEncryptPassword != "" && _model.PJLinkEncryptPassword != null)
            {
                PJLinkPassword = DataProtectionHelper.DecryptData(_model.PJLinkEncryptPassword);
            }
            if (_model.JsonRpcEncryptPassword != "" && _model.JsonRpcEncryptPassword != null)
            {
                JsonRpcPassword = DataProtectionHelper.DecryptData(JsonRpcEncryptPassword);
            }
            // StartMonitor reads MacAddressList.Count, so the list must be non-null before
            // monitoring starts.
            if (_model.MacAddressList == null)
            {
                _model.MacAddressList = new List<string>();
            }
            IsCheckEnabled = true;

            _isActiveFocusClosed = true;
            IsActiveFocusError = false;
            IsActiveFocusProcessing = false;
            IsActiveFocusSuccess = false;
            ActiveFocusStatus = ActiveFocusStatusEnums.Unknown;
            UpdateActiveFocusStatusText("");

            _isOSDCloneClosed = true;
            OSDCloneStatusVisibility = Visibility.Collapsed;
            IsOSDExporting = false;
            IsOSDImporting = false;
            OSDCloneStatus = OSDCloneResult.Unknown;
            OSDCloneStatusText = "";
            BindingOSDCloneDevice = null;
            IsOSDLockSupport = null;
            IsOSDLocked = null;
            H1000PresetIndex = 1;
            WebPort = Constant.GetInstance().DefaultRemoteControlPort;

            // A fresh lock object and worker table drop any mapping from schedules to workers left
            // over from an earlier run.
            _lockScheduleWorkTableObj = new object();
            _scheduleWorkTable = new Dictionary<ScheduleVM, Worker>();

            AFDataContext = new ActiveFocusVM();
            ACUDataContext = new ActiveColorUniformityVM();
            CADataContext = new CameraAutoTuneVM();
            IsGridViewItemLarge = true;
            IsSnVsTwsSnDifferent = false;
            // The sub-device gets a back-reference so it can reach this device.
            _ochubSubDevice = new OCHubSubDeviceVM();
            _ochubSubDevice.ParentDevice = this;

            // Runs InitGroupTag on this device's own tag collection, so schedules are rebuilt from
            // the model's tag list.
            InitGroupTag(GroupTagColle);
        }

        /// <summary>
        /// For each tag, removes the schedules whose origin is that tag's ID, re-adds the tag (and
        /// so its schedules) only if the model still lists it, then removes every schedule that has
        /// no origin. Tags missing from the model stay in the collection but lose their schedules.
        /// </summary>
        public void InitGroupTag(ObservableCollection<GroupTagVM> gTagColle)
        {
            // A copy is walked, since AddGroupTag replaces the tag in GroupTagColle, which Reinit
            // passes in here.
            foreach (GroupTagVM gTag in gTagColle.ToList())
            {
                List<ScheduleVM> deletionList = new List<ScheduleVM>();
                foreach (ScheduleVM s in ScheduleColle)
                {
                    ScheduleModel scheModel = s.GetModel();
                    // Only a string Comefrom is treated as a group-tag ID; a null or non-string
                    // origin is skipped here.
                    if (scheModel.Comefrom?.GetType() == typeof(string))
                    {
                        string sGroupTagID = scheModel.Comefrom as string;
                        if (gTag.ID == sGroupTagID)
                        {
                            // record the schedules to delete, do not delete at case, the foreach loop is using iterator on that object
                            deletionList.Add(s);
                        }
                    }
                }
                foreach (ScheduleVM d in deletionList)
                {
                    DeleteSchedule(d);
                }

                // AddGroupTag swaps in the tag by ID and calls AddSchedule for each of its
                // schedules, undoing the deletions above for tags the model still holds.
                if (_model.GroupTagList != null && _model.GroupTagList.Count > 0 && _model.GroupTagList.FirstOrDefault(x => gTag.ID == x.ID) != null)
                {
                    AddGroupTag(gTag);
                }

                // unbinding scheudles alone(post config)
                foreach (ScheduleVM s in ScheduleColle.ToList<ScheduleVM>())
                {
                    // The ToList copy lets DeleteSchedule remove items from ScheduleColle while
                    // this loop walks it.
                    if (s.ComeFrom == null)
                    {
                        DeleteSchedule(s);
                    }
                }
            }
        }

        // ------------------------------   Public Methods  ------------------------------
        public void StartMonitor(bool isContinueStatus = false)
        {
            // Clears the terminate and stop flags, reloads the lamp-hour setting, then starts the
            // transport chosen by the first true flag in the order PJLink, CGI, Calibre, Vioso,
            // else the worker thread. Controllers and timers are created only on the first start
            // and reused afterwards.
            _Terminate = false;
            IsStop = false;
            BroadcastMsg("MONITOR> <StartMonitor");
            LoadSetting();

            if (IsUsePJLink)
            {
                // The first start wires the controller's events and begins an asynchronous
                // connect. A later start with a connected controller re-fires the status timer at
                // once. A controller that exists but is not connected gets no action here.
                if (_pjlinkCtrl == null)
                {
                    _pjlinkCtrl = new PJLinkCtrl();
                    _pjlinkCtrl.Connected += On_PJLinkCtrl_Connected;
                    _pjlinkCtrl.Disconnected += On_PJLinkCtrl_Disconnected;
                    _pjlinkCtrl.PreviewSendCommand += On_PJLinkCtrl_PreviewSendCommand;
                    _pjlinkCtrl.CommandResponseReceived += On_PJLinkCtrl_CommandResponseReceived;
                    _pjlinkCtrl.BeginConnect(IpAddress, PJLinkPassword);
                }
                else if (_pjlinkCtrl.IsConnected)
                {
                    // Change(0, Timeout.Infinite) fires the callback once right away and sets no
                    // repeat period.
                    _pjlinkGetStatusTimer?.Change(0, Timeout.Infinite);
                }
            }
            else if (IsUseCgi)
            {
                // for Mivatix CGI, there is no asynchronous connection only.
                if (_cgiCtrl == null)
                {
                    // Blocks the calling thread until the CGI connection attempt completes.
                    CgiConnect().Wait();
                }
                // CGI and Calibre share _deviceGetStatusTimer, and its callback is fixed when it
                // is first created; later starts only re-fire it at once.
                if (_deviceGetStatusTimer == null)
                {
                    _deviceGetStatusTimer = new System.Threading.Timer(new TimerCallback(On_CgiGetStatus_Timeup), null, 0, Timeout.Infinite);
                }
                else
                {
                    _deviceGetStatusTimer.Change(0, Timeout.Infinite);
                }
            }
            else if (IsUseCalibre)
            {
                // for Calibre v1 and v2
                if (_calibreClient == null)
                {
                    CalibreConnect();
                }
                if (_deviceGetStatusTimer == null)
                {
                    _deviceGetStatusTimer = new System.Threading.Timer(new TimerCallback(On_CalibreGetStatus_Timeup), null, 0, Timeout.Infinite);
                }
                else
                {
                    _deviceGetStatusTimer.Change(0, Timeout.Infinite);
                }
            }
            else if (IsUseViosoProtocol)
            {
                // Each start creates a new Vioso controller and replaces any previous one.
                _viosoRemoteCtrl = new ViosoRemoteCtrl();
                ViosoConnect();
            }
            else // crestron related protocol
            {
                // The worker is created once and reused across stop/start until RemoveThread
                // discards it.
                if (tws == null)
                {
                    tws = new ThreadWithState(IpAddress, Name, UpdateUI) { IsCrestron = IsCrestron };
                }
                // When resuming, the worker is seeded with the values already shown, so the
                // display carries on from them instead of starting blank.
                if (isContinueStatus)
                {
                    tws.mStatus = this.Status;
                    // Only the digits are kept, e.g. a Lamp1Runtime of "1,234 h" becomes "1234".
                    tws.mLamp1Runtime = new string(Lamp1Runtime.Where(char.IsDigit).ToArray());
                    tws.mInputSource = this.InputSource;
                    // "1" marks a mute as on and "" as off; any other MuteState leaves the
                    // worker's mute fields as they were.
                    if (MuteState == StateEnum.MuteStates.AVmuteOn)
                    {
                        tws.mAmuteImage = "1";
                        tws.mVmuteImage = "1";
                    }
                    else if (MuteState == StateEnum.MuteStates.AmuteOn)
                    {
                        tws.mAmuteImage = "1";
                        tws.mVmuteImage = "";
                    }
                    else if (MuteState == StateEnum.MuteStates.VmuteOn)
                    {
                        tws.mAmuteImage = "";
                        tws.mVmuteImage = "1";
                    }
                }
                tws.DeviceType = DeviceType;
                tws.IsCrestron = IsCrestron;
                tws.updateIPName(IpAddress, Name);
                // Both model-name fields are filled from RegulatoryModelName.
                tws.mModelName = RegulatoryModelName;
                tws.mRegulatoryModelName = RegulatoryModelName;
                // The worker is asked to fetch MAC addresses only while none are stored.
                tws.IsUpdateMacAddress = (_model.MacAddressList.Count == 0) ? true : false;
                tws.mPort = RS232_Port;


                // The start request is made before the thread exists on the first run. The thread
                // is created only once and is a background thread, so it does not keep the process
                // alive.
                tws.RequestStart();
                if (mThread == null)
                {
                    mThread = new Thread(tws.ThreadProc);
                    mThread.IsBackground = true;
                    mThread.Start();
                }
                // An OC hub also opens its JSON-RPC link; a null connection state counts as not
                // connected, and the returned task is not awaited.
                if (IsOCHub)
                {
                    if (!IsJsonRpcConnected.GetValueOrDefault())
                        ConnectJsonRpcAsync(DefaultJsonRPCHotLine);
                }
                // The first start probes the web port immediately; a later start delays the probe
                // by 3600 * 1000 = 3,600,000 ms, one hour. The JSON-RPC port probe below follows
                // the same rule.
                if (_webPortDetectTimer == null)
                {
                    _webPortDetectTimer = new System.Threading.Timer(new TimerCallback(On_WebPortDetect_Timeup));
                    _webPortDetectTimer.Change(0, Timeout.Infinite);
                }
                else
                {
                    _webPortDetectTimer.Change(3600 * 1000, Timeout.Infinite);
                }
                if (_jsonRpcPortDetectTimer == null)
                {
                    _jsonRpcPortDetectTimer = new System.Threading.Timer(new TimerCallback(On_JsonRpcPortDetect_Timeup));
                    _jsonRpcPortDetectTimer.Change(0, Timeout.Infinite);
                }
                else
                {
                    _jsonRpcPortDetectTimer.Change(3600 * 1000, Timeout.Infinite);
                }
            }
            // Runs for every protocol branch.
            TimerKeepAlive();
        }
        /// <summary>
        /// Pauses polling for the active transport while keeping controllers, connections and
        /// threads, so StartMonitor can resume them. The Vioso branch does nothing. The CGI/Calibre
        /// branch expects StartMonitor to have created _deviceGetStatusTimer.
        /// </summary>
        public void StopMonitor()
        {
            BroadcastMsg("MONITOR> <StopMonitor");
            if (IsUsePJLink)
            {
                _pjlinkGetStatusTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
            else if (IsUseCalibre || IsUseCgi)
            {
                _deviceGetStatusTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            else if (IsUseViosoProtocol)
            {
            }
            else
            {
                tws.RequestStop();
                _webPortDetectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                _jsonRpcPortDetectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }
            IsStop = true;
        }

        public void RemoveThread()
        {
            // Setting _Terminate first marks the device as shutting down before its parts are
            // closed.
            _Terminate = true;
            IsStop = true;
            // Each branch closes and disposes its controller and timers and sets them to null, so
            // the next StartMonitor takes its first-start path again.
            if (IsUsePJLink)
            {
                _pjlinkCtrl?.Close();
                _pjlinkGetStatusTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                _pjlinkGetStatusTimer?.Dispose();
                _pjlinkReConnectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                _pjlinkReConnectTimer?.Dispose();
                _pjlinkCtrl = null;
                _pjlinkGetStatusTimer = null;
                _pjlinkReConnectTimer = null;
            }
            else if (IsUseCalibre || IsUseCgi)
            {
                _deviceGetStatusTimer?.Dispose();
                _deviceGetStatusTimer = null;
                // Both the CGI and the Calibre client are closed whichever of the two flags is
                // set.
                _cgiCtrl?.Close();
                _cgiCtrl = null;
                _calibreClient?.Close();
                _calibreClient = null;
            }
            else if (IsUseViosoProtocol)
            {
            }
            else // crestron related protocol
            {
                // The worker must exist here, which holds only after the worker branch of
                // StartMonitor has run.
                tws.RequestTerminate();
                _webPortDetectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                _webPortDetectTimer = null;
                _jsonRpcPortDetectTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                _jsonRpcPortDetectTimer = null;
                StopMonitorSubDevice();
                CloseJsonRpc();
            }

            // Aborts the worker thread and drops both references, so a later start creates a new
            // worker and a new thread.
            if (mThread != null)
            {
                mThread.Abort();
                tws = null;
                mThread = null;
            }
            // The System.Timers timer is disabled before it is disposed, so no further Elapsed
            // events are raised.
            if (_Timer != null)
            {
                _Timer.Enabled = false;
                _Timer.Dispose();
                _Timer = null;
            }
        }

        public bool WaitThreadExited()
        {
            // Polls until IsExited reaches 0, returning true then or false once 3000 ms pass
            // without it.
            return SpinWait.SpinUntil(() => IsExited == 0, 3000);
        }

        public void SwitchInputSource()
        {
            // Records a deadline 12 seconds from now and notifies bindings so
            // IsSwitchingInputSource is read again against it.
            _switchingInputSource = DateTime.Now.AddSeconds(12);
            base.RaisePropertyChanged("IsSwitchingInputSource");
        }

        public void SetInputSource(string s)
        {
            // Updates both the worker's cached input source and the displayed one; needs the
            // worker to exist.
            tws.mInputSource = s;
            InputSource = s;
        }

        public void AddHistory(string s)
        {
            // A null history is recreated, so AddHistory works before Reinit.
            if (_history_cmd == null)
                _history_cmd = new List<TimestampLog>();
            _history_cmd.Add(new TimestampLog { Str = s });
            // The oldest entry is dropped as soon as the count reaches 32, so the list holds at
            // most 31 entries when the method returns.
            if (_history_cmd.Count() >= 32)
            {
                _history_cmd.RemoveAt(0);
            }
        }

        public string GetHistory(int second)
        {
            if (_history_cmd == null || _history_cmd.Count() == 0)
                return string.Empty;
            string s = "";
            try
            {
                // Keeps entries stamped within the last `second` seconds, e.g. 10 keeps those
                // newer than now minus 10 s. Their Str values are joined in list order with no
                // separator.
                List<TimestampLog> lst = _history_cmd.FindAll(p => p.Ts >= DateTime.Now.AddSeconds(-second));
                foreach (TimestampLog tlo in lst)
                {
                    s += tlo.Str;
                }
            }
            catch
            {
                // Any exception is swallowed, and the method returns whatever text was built
                // before it.
                ;
            }
            return s;
        }

        public void setMuteStatus(StateEnum.MuteStates cmd)
        {
            // MuteState is always updated. The worker's mute fields and MuteStatus change only for
            // the four listed cases, so VmuteOn, VmuteOff or Unavailable leave them as before.
            MuteState = cmd;
            switch (cmd)
            {
                case StateEnum.MuteStates.AmuteOff:
                    tws.mAmuteImage = "";
                    tws.mVmuteImage = "";
                    MuteStatus = "OFF";
                    break;
                case StateEnum.MuteStates.AmuteOn:
                    tws.mAmuteImage = "1";
                    tws.mVmuteImage = "";
                    MuteStatus = "Audio mute";
                    break;
                case StateEnum.MuteStates.AVmuteOff:
                    tws.mAmuteImage = "";
                    tws.mVmuteImage = "";
                    MuteStatus = "OFF";
                    break;
                case StateEnum.MuteStates.AVmuteOn:
                    tws.mAmuteImage = "1";
                    tws.mVmuteImage = "1";
                    MuteStatus = "AV mute";
                    break;
            }
        }

        public ThreadState MonitorStatus()
        {
            // Needs mThread, which only the worker branch of StartMonitor creates.
            return mThread.ThreadState;
        }

        public bool CheckCommandSyntax(string cmdLine)
        {
            // PJLink lines are valid when PJLinkCommand parses them to a non-null result; all
            // others are checked by the RS-232 parser.
            return IsUsePJLink ? (PJLinkCommand.TryParseCommandLine(cmdLine) != null) : AsyncRS232.TryParseCommandLine(cmdLine);
        }

        public string SendCommand(string cmd, string cmdFrom)
        {
            // The PJLink send is asynchronous, so an empty string is returned at once instead of a
            // reply; other transports return the worker's reply.
            if (IsUsePJLink)
            {
                _pjlinkCtrl.BeginSendCommand(cmd, cmdFrom);
                return "";
            }
            else
                return tws.SendCommand(cmd);
        }
        public string ReadTelnetRawResponse(string cmd)
        {
            return tws.ReadTelnetRawResponse(cmd);
        }

        public string GetRegulatoryModelName()
        {
            // Sends a fixed raw command through the worker and returns the raw reply unparsed.
            return tws.SendCommand("~00151 3");

        }

        public string GetSystemVersion()
        {
            return tws.GetSystemVersion();
        }

        public string GetMuteRawCommand(StateEnum.MuteStates cmd)
        {
            // Maps a mute state to the raw command for this device type. A pairing a type does not
            // list, and any unlisted device type, yields "".
            string sc = "";
            if (DeviceType == DeviceTypeEnum.DeviceType.MivatixProjectorRS232)
            {
                switch (cmd)
                {
                    case StateEnum.MuteStates.AmuteOff:
                        sc = "~0003 0";
                        break;
                    case StateEnum.MuteStates.AmuteOn:
                        sc = "~0003 1";
                        break;
                    case StateEnum.MuteStates.AVmuteOff:
                        sc = "~0002 0";
                        break;
                    case StateEnum.MuteStates.AVmuteOn:
                        sc = "~0002 1";
                        break;
                }
                return sc;
            }
            else if (DeviceType == DeviceTypeEnum.DeviceType.MivatixIFPRS232 || DeviceType == DeviceTypeEnum.DeviceType.MivatixFPRS232)
            {
                // For IFP and FP panels, video mute and AV mute share a command, e.g. AVmuteOn
                // gives "~0013 1".
                switch (cmd)
                {
                    case StateEnum.MuteStates.VmuteOff:
                    case StateEnum.MuteStates.AVmuteOff:
                        sc = "~0013 0";
                        break;
                    case StateEnum.MuteStates.VmuteOn:
                    case StateEnum.MuteStates.AVmuteOn:
                        sc = "~0013 1";
                        break;
                    case StateEnum.MuteStates.AmuteOff:
                        sc = "~0080 0";
                        break;
                    case StateEnum.MuteStates.AmuteOn:
                        sc = "~0080 1";
                        break;
                }
                return sc;
            }
            else if (DeviceType == DeviceTypeEnum.DeviceType.MivatixAIO163LEDRS232)
            {
                // This type maps only the two audio mute states.
                switch (cmd)
                {
                    case StateEnum.MuteStates.AmuteOff:
                        sc = "~0080 0";
                        break;
                    case StateEnum.MuteStates.AmuteOn:
                        sc = "~0080 1";
                        break;
                }
                return sc;
            }
            else if (DeviceType == DeviceTypeEnum.DeviceType.MivatixCtrlHub)
            {
                switch (cmd)
                {
                    case StateEnum.MuteStates.AmuteOff:
                        sc = "~0080 0";
                        break;
                    case StateEnum.MuteStates.AmuteOn:
                        sc = "~0080 1";
                        break;
                    case StateEnum.MuteStates.AVmuteOff:
                        sc = "~0002 0";
                        break;
                    case StateEnum.MuteStates.AVmuteOn:
                        sc = "~0002 1";
                        break;
                }
                return sc;
            }
            return "";
        }

        public string SetIFPMuteState(StateEnum.MuteStates cmd)
        {
            // This and the next two setters pass straight to the worker and return its reply; the
            // worker must exist.
            return tws.SetIFPMuteState(cmd);
        }

        public string SetAIO163MuteState(StateEnum.MuteStates cmd)
        {
            return tws.SetAIO163MuteState(cmd);
        }

        public string SetOCHubMuteState(StateEnum.MuteStates cmd)
        {
            return tws.SetOCHubMuteState(cmd);
        }
        public string SetMuteState(StateEnum.MuteStates cmd, string cmdFrom)
        {
            // PJLink sends the mute asynchronously and returns ""; other transports return the
            // worker's reply packet.
            if (IsUsePJLink)
            {
                _pjlinkCtrl.SetMute(cmd, cmdFrom);
                return "";
            }
            else
            {
                String recvPkt = tws.SetMuteState(cmd);
                return recvPkt;
            }
        }

        public void SendWOL(string cmdFrom = "")
        {
            // Every known MAC address is logged before sending.
            foreach (string m in MacAddressList)
            {
                LogWriteLine("MacAddressList", m, CommandFromEnumerator.TypeEnum.Monitor);
            }
            // Only the last MAC in the list is woken. With an empty list nothing is sent and no
            // history is written.
            string bestMac = MacAddressList.LastOrDefault();
            if (bestMac != null)
            {
                for (int i = 0; i < 3; i++)
                {
                    WOLTool.WakeUp(bestMac, 9); // WOL call 3 time to ensure that the wol action is applying
                }
                BroadcastMsg("WOL> <" + bestMac);
                // The wake-up is recorded with its source, target MAC and current time.
                HistoryManager.InsertWOLHistory(cmdFrom, this, bestMac, DateTime.Now);
            }
        }

        public string SetOSDLock(string pw, bool isLock)
        {
            // Passes the password and lock flag to the worker and returns its reply.
            string rt = tws.SetOSDLock(pw, isLock);
            return rt;
        }

        public string GetSecurityPasswordStatus()
        {
            string rt = tws.GetSecurityPasswordStatus();
            return rt;
        }

        public void SetLensSetting(LensSettingEnum act, int hold)
        {
            // Each action blocks until its JSON-RPC call completes, with `hold` passed through,
            // and needs _jsonRpcCtrl to exist. Calibration maps to centring the lens shift, and an
            // unlisted action does nothing.
            switch (act)
            {
                case LensSettingEnum.LensShiftUp:
                    _jsonRpcCtrl.LensShiftUp(hold).Wait();
                    break;
                case LensSettingEnum.LensShiftDown:
                    _jsonRpcCtrl.LensShiftDown(hold).Wait();
                    break;
                case LensSettingEnum.LensShiftLeft:
                    _jsonRpcCtrl.LensShiftLeft(hold).Wait();
                    break;
                case LensSettingEnum.LensShiftRight:
                    _jsonRpcCtrl.LensShiftRight(hold).Wait();
                    break;
                case LensSettingEnum.FocusIn:
                    _jsonRpcCtrl.LensFocusIn(hold).Wait();
                    break;
                case LensSettingEnum.FocusOut:
                    _jsonRpcCtrl.LensFocusOut(hold).Wait();
                    break;
                case LensSettingEnum.ZoomIn:
                    _jsonRpcCtrl.LensZoomIn(hold).Wait();
                    break;
                case LensSettingEnum.ZoomOut:
                    _jsonRpcCtrl.LensZoomOut(hold).Wait();
                    break;
                case LensSettingEnum.Calibration:
                    _jsonRpcCtrl.LensShiftCenter(hold).Wait();
                    break;
            }
        }

        public bool MonitorAlive()
        {
            // Reports whether the worker is alive; needs the worker to exist.
            return tws.Alive();
        }

        public void LoadSetting()
        {
            // The settings file holds one XML-serialized string. Without the file the value
            // defaults to "1500". A malformed file makes Deserialize throw, and the exception is
            // not caught here.
            if (System.IO.File.Exists(settingsFileName))
            {
                XmlSerializer xs = new XmlSerializer(typeof(string));
                using (XmlReader creater = XmlReader.Create(settingsFileName))
                {
                    RemindLampHours = (string)xs.Deserialize(creater);
                }
            }
            else
            {
                RemindLampHours = "1500";
            }
        }

        public void AddSchedule(ScheduleVM sch)
        {
            // A schedule already in the collection is ignored. Its enable flag is appended at the
            // same index to keep the two lists aligned.
            if (!ScheduleColle.Contains(sch))
            {
                ScheduleColle.Add(sch);
                ScheduleEnableColle.Add(sch.Enable);
                // The model lists are appended only when the model does not already hold this
                // schedule model, so schedules loaded from the model are not duplicated there.
                if (!_model.ScheduleList.Contains(sch.GetModel()))
                {
                    _model.ScheduleList.Add(sch.GetModel());
                    _model.ScheduleEnableList.Add(sch.Enable);
                }
                RaisePropertyChanged("IsScheduled");
            }
        }

        public void DeleteSchedule(ScheduleVM sch)
        {
            // Removes at one index from each aligned pair; a schedule missing from a list is
            // skipped for that list only.
            int idx = ScheduleColle.IndexOf(sch);
            if (idx >= 0)
            {
                ScheduleColle.RemoveAt(idx);
                ScheduleEnableColle.RemoveAt(idx);
            }
            idx = _model.ScheduleList.IndexOf(sch.GetModel());
            if (idx >= 0)
            {
                _model.ScheduleList.RemoveAt(idx);
                _model.ScheduleEnableList.RemoveAt(idx);
            }
            // Notify all workers was executing (timer busy) by this schedule are obsoleted
            sch.TaskToken++;
            RaisePropertyChanged("IsScheduled");
        }

        // ScheduleEnable related interface is used for ScheduleColle and ScheduleEnableColle sync
        public int GetIndexofSchedule(ScheduleVM target)
        {
            // Returns -1 when the schedule is not in ScheduleColle.
            return ScheduleColle.IndexOf(target);
        }

        public bool IsScheduleEnabled(ScheduleVM target)
        {
            // Reads the flag at the schedule's index; a schedule that is not present gives index
            // -1, and the indexer throws ArgumentOutOfRangeException.
            return ScheduleEnableColle[GetIndexofSchedule(target)];
        }

        public void SetScheduleEnabled(ScheduleVM target, bool value)
        {
            int idx = GetIndexofSchedule(target);
            // The same index is written into the model's flag list, which relies on the model's
            // order matching ScheduleColle.
            ScheduleEnableColle[idx] = value;
            _model.ScheduleEnableList[idx] = value;
            RaisePropertyChanged("IsScheduled");
        }

        public void UpdateScheduleVisibility()
        {
            // Only raises the IsScheduled notification so bindings re-read it.
            RaisePropertyChanged("IsScheduled");
        }

        public void RemoveScheduleEnabled(ScheduleVM target)
        {
            // Removes only the enable flag at the schedule's index from both flag lists;
            // ScheduleColle and the model's schedule list are untouched.
            int idx = GetIndexofSchedule(target);
            ScheduleEnableColle.RemoveAt(idx);
            _model.ScheduleEnableList.RemoveAt(idx);
            RaisePropertyChanged("IsScheduled");
        }

        public void AddGroupTag(GroupTagVM gTag)
        {
            // Tags are matched by ID, so an incoming tag with an existing ID replaces the old one,
            // which moves to the end of the collection.
            GroupTagVM existingGT = GroupTagColle.FirstOrDefault(x => x.ID == gTag.ID);
            if (existingGT != null)
            {
                GroupTagColle.Remove(existingGT);
            }
            GroupTagColle.Add(gTag);

            // Removing this device before adding it keeps a single entry for it in the tag's
            // device list.
            if (gTag.ChildDeviceColle.Contains(this))
            {
                gTag.ChildDeviceColle.Remove(this);
            }
            gTag.ChildDeviceColle.Add(this);

            // update model
            if (_model.GroupTagList == null)
            {
                _model.GroupTagList = new List<GroupTagModel>();
            }
            // The model's tag list is also replaced by ID, and is created first if it is null.
            GroupTagModel bindGT = _model.GroupTagList.FirstOrDefault(x => x.ID == gTag.ID);
            if (bindGT != null)
            {
                _model.GroupTagList.Remove(bindGT);
            }
            _model.GroupTagList.Add(gTag.GetModel());

            // AddSchedule skips schedules already present, so calling this again for the same tag
            // adds no duplicates.
            foreach (ScheduleVM s in gTag.ScheduleColle)
            {
                AddSchedule(s);
            }
            RaisePropertyChanged("GroupTagsText");
        }

        public void DeleteGroupTag(GroupTagVM gTag)
        {
            // Removal is by reference, unlike AddGroupTag's match by ID, and this device is
            // unlinked from the tag only when the tag was found.
            int idx = GroupTagColle.IndexOf(gTag);
            if (idx >= 0)
            {
                GroupTagColle.RemoveAt(idx);
                gTag.ChildDeviceColle.Remove(this);
            }
            // Needs _model.GroupTagList to be non-null, and finds the entry with IndexOf on the
            // tag's model.
            idx = _model.GroupTagList.IndexOf(gTag.GetModel());
            if (idx >= 0)
            {
                _model.GroupTagList.RemoveAt(idx);
            }
            // Every schedule the tag carries is removed from this device.
            foreach (ScheduleVM s in gTag.ScheduleColle)
            {
                DeleteSchedule(s);
            }
            RaisePropertyChanged("GroupTagsText");
        }

        public DeviceModel GetModel()
        {
            // Returns the same model instance that the schedule and tag methods keep in step, not
            // a copy.
            return this._model;
        }

        public override string ToString()
        {
            // Produces e.g. "Name:P1, Protocol:PJLink".
            string str = "Name:" + this.Name + ", Protocol:" + this.ProtocolText;
            return str;
        }

        // ------------------------------   Internal Methods  ------------------------------
        private void BroadcastMsg(string str)
        {
            // Prefixes the device identity, e.g. "MONITOR> <StartMonitor" for a device named P1
            // becomes "<IpAddress> P1 <MONITOR> <StartMonitor>".
            str = this.IpAddress + " " + Name + " <" + str + ">";
            SingletonCmd.Instance.BroadcastMsg(str);
        }

        private void BroadcastMsg(string tag, string where, string str)
        {
            // Tag "WOL", where "x" and text "y" give "WOL> <x> <y", which the overload above then
            // wraps in the device prefix and the closing ">".
            string broadStr = tag + "> <" + where + "> <" + str;
            this.BroadcastMsg(broadStr);
        }

        private void LogWriteLine(string method, string str, CommandFromEnumerator.TypeEnum fromType = CommandFromEnumerator.TypeEnum.Monitor)
        {
            if (fromType == CommandFromEnumerator.TypeEnum.Monitor) // lanlaLia lamp status from device, Show MONITOR
            {
                // A Monitor source also yields "<IpAddress> <Name> <MONITOR> [method]:text"; other
                // sources keep the enum name's own casing.
                SingletonCmd.Instance.BroadcastMsg(this.IpAddress + " " + Name + " <" + fromType.ToString().ToUpper() + "> [" + method + "]:" + str);
            }
            else
                SingletonCmd.Instance.BroadcastMsg(this.IpAddress + " " + Name + " <" + fromType.ToString() + "> [" + method + "]:" + str);
        }

        private System.Windows.Media.ImageSource getImage(string image)
        {
            // A path containing ".png" after its first character is rewritten to the svg variant,
            // e.g. "images/lamp.png" becomes "images/svg/lamp.svg"; any other path is used
            // unchanged.
            if (image.IndexOf(".png") > 0)
            {
                image = image.Replace(".png", ".svg");
                image = image.Replace("images/", "images/svg/");
            }

            SVGConverter converter = new SVGConverter();
            // The path is resolved as a relative URI and rendered through SVGConverter.
            return converter.GetImage(new Uri(image, UriKind.Relative));
        }


    }
}
