/*
 * Polls one networked display device in a background loop and publishes its state through public
 * fields for the UI. ThreadProc opens an AsyncRS232 connection to the stored address and port. It
 * then repeats rounds: check liveness, verify that responses are consistent, read the power state
 * and, while the device is on, read a set of values chosen by DeviceType. Each result reaches the
 * UI through the callback, run on this object's dispatcher. ShouldStop pauses the loop,
 * _shouldTerminate ends it, and IsStoped and IsExited report progress back to callers. The public
 * Set/Get methods share the same connection, switching it to external mode for each call and back
 * to monitor mode afterwards.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json.Linq;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.ViewModel;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia
{
    /// <summary>
    /// Deriving from DependencyObject provides the Dispatcher that UpdateData uses to run the UI
    /// callback on the thread that created this object.
    /// </summary>
    public class ThreadWithState : DependencyObject
    {
        private string IpAddress;
        private string ProjName;
        /// <summary>
        /// 5 means unknown (set at construction and after a failed liveness check); 0, 1, 2 and 3
        /// come from ReadPowerState; any other returned number leaves the previous value in place.
        /// </summary>
        public int mStatus;
        public string mStatusImage;
        public string mAmuteImage = "";
        public string mVmuteImage = "";
        public string mLamp1Runtime;
        public string mLamp2Runtime;
        public string mTemperature;
        public string mTemperatureLevel;
        public string mFanLevel;
        public string mLampErrorImage;
        public string mTempErrorImage;
        public string mFanErrorImage;
        public string mInputSource;
        public string mModelName = "";
        public string mRegulatoryModelName = "";
        public string mMacAddress = "";
        public string mActiveFocusStatus = "";
        public string mOSDLockStatus = "";
        public string mSystemVersion = "";
        /// <summary>
        /// Starts as null rather than empty, unlike the other text fields, and stays null until the
        /// device is first seen on, or for good for models in modelWithoutSerialNumber.
        /// </summary>
        public string mSerialNumber = null;
        /// <summary>
        /// Read only once, when ThreadProc builds the connection, so changing it later has no
        /// effect on a running loop.
        /// </summary>
        public int mPort = 23;
        public bool IsErrorOccur;
        public bool IsCrestron;
        /// <summary>
        /// When true, every round that passes verification re-reads the MAC address, whatever the
        /// power state.
        /// </summary>
        public bool IsUpdateMacAddress;
        public DeviceTypeEnum.DeviceType DeviceType;
        /// <summary>
        /// Copy of the connection's raw history, refreshed at the end of each round and during the
        /// wait between rounds.
        /// </summary>
        public string rawhistory = "";
        private UpdateUICallBack callback;
        private AsyncRS232 monitor;
        /// <summary>
        /// Kept as an int so Interlocked can be used on it; 1 means a stop has been requested.
        /// </summary>
        private int _shouldStopValue = 0;  // 用於 Interlocked.CompareExchange
        private bool ShouldStop
        {
            // CompareExchange with value and comparand both 1 writes only when the field is
            // already 1, so the field never changes and the call acts as an atomic read.
            get => Interlocked.CompareExchange(ref _shouldStopValue, 1, 1) == 1;
            set
            {
                // Each branch changes the field only from the opposite value, so setting true
                // while it is already 1, or false while it is 0, does nothing.
                if (value)
                    Interlocked.CompareExchange(ref _shouldStopValue, 1, 0);
                else
                    Interlocked.CompareExchange(ref _shouldStopValue, 0, 1);
            }
        }
        /// <summary>
        /// Once true, the loop exits at the top of its next round; RequestStart does not clear it,
        /// so a terminated instance cannot be resumed.
        /// </summary>
        private bool _shouldTerminate = false;
        /// <summary>
        /// The constructor sets this to false; after that it turns true whenever the loop idles at
        /// the top or returns, and false again when a polling round begins.
        /// </summary>
        public bool IsStoped { get; private set; } = true;
        private string _prefix;
        /// <summary>
        /// Counts every round that gets past the idle check, including rounds that then fail the
        /// liveness check.
        /// </summary>
        public int monitor_round = 0;

        /// <summary>
        /// -1 until the first polling round starts, 1 from then on, and 0 once ThreadProc has
        /// returned.
        /// </summary>
        private int _isExited = -1;
        public int IsExited
        {
            get => _isExited;
            private set => Interlocked.Exchange(ref _isExited, value);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the polling thread blocks until the callback has
        /// finished on the dispatcher thread.
        /// </summary>
        private void UpdateData()
        {
            if (callback != null)
                Dispatcher.Invoke(callback);
        }
        /// <summary>
        /// Only fills placeholders and marks the state unknown; no connection is opened here.
        /// DeviceType and mPort must be set before ThreadProc starts, because ThreadProc reads them
        /// while building the connection.
        /// </summary>
        public ThreadWithState(string ipAddress, string projName, UpdateUICallBack callbackDelegate)
        {
            IpAddress = ipAddress;
            ProjName = projName;
            mStatus = 5;
            mInputSource = "N/A";
            mLamp1Runtime = "N/A";
            mTemperature = "N/A";
            mTemperatureLevel = "";
            mFanLevel = "";
            callback = callbackDelegate;
            IsCrestron = false;
            IsStoped = false;
            IsExited = -1;
        }
        /// <summary>
        /// IpAddress is used to build the connection and log prefix only when ThreadProc starts, so
        /// a running loop keeps its old connection and prefix. The ARP fallback for the MAC address
        /// does pick up the new address.
        /// </summary>
        public void updateIPName(string ipAddress, string projName)
        {
            IpAddress = ipAddress;
            ProjName = projName;
        }
        /// <summary>
        /// The loop sets IsStoped only at the top of a round, so any read in progress must first
        /// finish and reach a CheckStop. The wait gives up after 3000 ms and gives no sign of
        /// whether the loop actually stopped.
        /// </summary>
        public void RequestStop()
        {
            ShouldStop = true;
            // Wait for thread to stop
            SpinWait.SpinUntil(() => IsStoped, 3000);
        }
        /// <summary>
        /// Clears the stop flag; polling resumes at the loop's next one-second check once endTime
        /// has passed.
        /// </summary>
        public void RequestStart()
        {
            ShouldStop = false;
        }
        /// <summary>
        /// Does not wait for the loop; the null-conditional call covers the case where ThreadProc
        /// has not yet created the connection.
        /// </summary>
        public void RequestTerminate()
        {
            ShouldStop = true;
            _shouldTerminate = true;
            monitor?.Close();
        }

        private void BroadcastMsg(string str)
        {
            SingletonCmd.Instance.BroadcastMsg(str);
        }

        /// <summary>
        /// Picks the mute queries by DeviceType and maps each reply to the audio and video mute
        /// icon paths; results it does not recognise leave the current icons untouched.
        /// </summary>
        private void updateMute()
        {
            if (DeviceType == DeviceTypeEnum.DeviceType.MivatixProjectorRS232 ||
                DeviceType == DeviceTypeEnum.DeviceType.MivatixCtrlHub)
            {
                // A stop check comes before each serial query, so a pending stop skips the
                // remaining reads instead of waiting for them.
                if (CheckStop()) return;
                BroadcastMsg(String.Format("{0} SEND ReadAVMuteState", _prefix));
                StateEnum.MuteStates muteState = this.monitor.ReadAVMuteState();
                BroadcastMsg(String.Format("{0} RECV ReadAVMuteState:{1}", _prefix, muteState));
                // AVmuteOn sets both icons and returns early, so the audio-only read below cannot
                // overwrite the video icon. AVmuteOff clears both and falls through; any other
                // result falls through with the icons unchanged.
                switch (muteState)
                {
                    case StateEnum.MuteStates.AVmuteOn:
                        this.mAmuteImage = "images/P08.png";  //amute image
                        this.mVmuteImage = "images/P09.png"; //vmute image
                        return;
                    case StateEnum.MuteStates.AVmuteOff:
                        this.mAmuteImage = "";  //amute image
                        this.mVmuteImage = "";  //vmute image
                        //no return
                        break;
                }
                if (CheckStop()) return;
                BroadcastMsg(String.Format("{0} SEND ReadMuteState", _prefix));
                muteState = this.monitor.ReadMuteState();
                BroadcastMsg(String.Format("{0} RECV ReadMuteState:{1}", _prefix, muteState));
                // Only audio-mute replies are handled here, so any other reply leaves the icons as
                // the first switch set them.
                switch (muteState)
                {
                    case StateEnum.MuteStates.AmuteOn:
                        this.mAmuteImage = "images/P08.png";  //amute image
                        this.mVmuteImage = ""; //vmute image
                        break;
                    case StateEnum.MuteStates.AmuteOff:
                        this.mAmuteImage = "";  //amute image
                        this.mVmuteImage = "";  //vmute image
                        break;
                }
            }
            else if (DeviceType == DeviceTypeEnum.DeviceType.MivatixIFPRS232 ||
                    DeviceType == DeviceTypeEnum.DeviceType.MivatixFPRS232) //IFP/flat panel
            {
                if (CheckStop()) return;
                BroadcastMsg(String.Format("{0} SEND ReadVideoMuteState", _prefix));
                StateEnum.MuteStates vMuteState = this.monitor.ReadVideoMuteState();
                BroadcastMsg(String.Format("{0} RECV ReadVideoMuteState:{1}", _prefix, vMuteState));
                // On these panels video and audio mute are read separately, and each icon is
                // updated only from its own reply.
                switch (vMuteState)
                {
                    case StateEnum.MuteStates.VmuteOn:
                        this.mVmuteImage = "images/P09.png"; //vmute image
                        break;
                    case StateEnum.MuteStates.VmuteOff:
                        this.mVmuteImage = "";  //vmute image
                        break;
                }
                if (CheckStop()) return;
                BroadcastMsg(String.Format("{0} SEND ReadMuteState", _prefix));
                vMuteState = this.monitor.ReadMuteState();
                BroadcastMsg(String.Format("{0} RECV ReadMuteState:{1}", _prefix, vMuteState));
                switch (vMuteState)
                {
                    case StateEnum.MuteStates.AmuteOn:
                        this.mAmuteImage = "images/P08.png";  //amute image
                        break;
                    case StateEnum.MuteStates.AmuteOff:
                        this.mAmuteImage = "";  //amute image
                        break;
                }
            }
            else if (DeviceType == DeviceTypeEnum.DeviceType.MivatixAIO163LEDRS232)
            {
                if (CheckStop()) return;
                BroadcastMsg(String.Format("{0} SEND ReadMuteState", _prefix));
                StateEnum.MuteStates vMuteState = this.monitor.ReadMuteState();
                BroadcastMsg(String.Format("{0} RECV ReadMuteState:{1}", _prefix, vMuteState));
                // This branch never touches mVmuteImage, so it keeps whatever value it last had.
                switch (vMuteState)
                {
                    case StateEnum.MuteStates.AmuteOn:
                        this.mAmuteImage = "images/P08.png";  //amute image
                        break;
                    case StateEnum.MuteStates.AmuteOff:
                        this.mAmuteImage = "";  //amute image
                        break;
                }
            }
        }

        /// <summary>
        /// Blocks until RequestTerminate is called, so it must run on its own thread. Each call
        /// creates a fresh connection.
        /// </summary>
        public void ThreadProc()
        {
            int value = -1;
            int fanx = 0;
            bool isTelnetSpecialCmd = false;

            // 改善 logging 可讀性
            _prefix = IpAddress + " " + ProjName + " <MONITOR telnet>";

            // The special telnet command mode is enabled only for the AIOLED device type.
            int monitorPort = this.mPort;
            if (DeviceType == DeviceTypeEnum.DeviceType.MivatixAIOLEDRS232)
            {
                isTelnetSpecialCmd = true;
            }
            monitor = new AsyncRS232(IpAddress, monitorPort, isTelnetSpecialCmd);
            //立刻傳送 callback message. 顯示. 
            UpdateData();
            this.IsErrorOccur = false;
            // Starting endTime at now makes the first round run at once. Later it holds the
            // earliest time the next round may start: 6 s after a failure, or 6 or 12 s after a
            // full round.
            DateTime endTime = DateTime.Now;

            // Both deadlines start at now so the first on-state round may read them. But mStatus
            // starts at 5, so the first time the device reads as on, the fan deadline is pushed 50
            // s ahead anyway.
            DateTime lamp_runtime_deadline = DateTime.Now;
            DateTime fan_level_deadline = DateTime.Now;
            // Models in this set skip the OSD lock read; either model name matching is enough, and
            // the default string comparer makes the match exact and case-sensitive.
            HashSet<string> combineModel = new HashSet<string>
            {
                "L65OA-BOP111A-G",
                "L75OA-BOP111A-G",
                "L86OA-BOP111A-G",
                "ULUGRK",
                "UTUGRK",
                "UBLGRK",
                "SLUGRK",
                "STUGRK",
                "SBLGRK"
            };
            // Models in this set skip the serial number read; this is a subset of combineModel.
            HashSet<string> modelWithoutSerialNumber = new HashSet<string>
            {
                "SLUGRK",
                "STUGRK",
                "SBLGRK"
            };

            while (!this._shouldTerminate)
            {
                // While paused or backing off, the loop reports IsStoped and refreshes the UI once
                // a second. For example, after a failure at time T it idles here until T+6 s.
                if (this.ShouldStop || (endTime - DateTime.Now).TotalSeconds > 0)
                {
                    IsStoped = true;
                    UpdateData();
                    Thread.Sleep(1000);
                    continue;
                }

                // Puts the connection back into monitor mode at the start of each round, whatever
                // an earlier external call left it in.
                monitor.commandState = AsyncRS232.CommandState.monitor;
                IsStoped = false;
                IsExited = 1;
                // Cleared here, so the emptyReturn checks for the fan deadline and endTime reflect
                // only replies received during this round.
                monitor.emptyReturn = false;
                monitor_round++;
                // When the connection is dead, the status, icons and input source are reset and
                // the error flag is set. Lamp runtime and temperature keep their last values. The
                // next attempt is made after 6 s.
                bool alive = monitor.Alive();
                if (!alive)
                {
                    //call callback function to UI control
                    this.mStatus = 5; //device state unknown
                    this.mStatusImage = "/LAN_icon_23/ic_error_connect_01.svg"; //device image
                    this.mAmuteImage = "";  //amute image
                    this.mVmuteImage = "";  //vmute image
                    this.mLampErrorImage = ""; //lamp image
                    this.mTempErrorImage = "";//temp image
                    this.mFanErrorImage = ""; //Fan image
                    this.mInputSource = "N/A";
                    this.IsErrorOccur = true;
                    monitor.rawhistory = "";
                    UpdateData();
                    endTime = DateTime.Now.AddSeconds(6);
                    continue;
                }
                this.IsErrorOccur = false;
                BroadcastMsg(String.Format("{0} SEND ReadPowerState", _prefix));
                int numb = this.monitor.ReadPowerState();
                BroadcastMsg(String.Format("{0} RECV ReadPowerState:{1}", _prefix, numb));
                // If two identical queries give different answers, the connection is closed and
                // the round is abandoned with the same 6 s back-off as a dead connection.
                if (!VerifyResponse())
                {
                    monitor.Close();
                    endTime = DateTime.Now.AddSeconds(6);
                    continue;
                }

                // Entering state 1 from any other state delays the fan level read by 50 s. For
                // example, a change from 3 to 1 at time T means no fan read before T+50 s. Staying
                // in 1 leaves the deadline alone.
                switch (numb)
                {
                    case 1: //projector On=1
                        if (this.mStatus != 1)
                        {
                            fan_level_deadline = DateTime.Now.AddSeconds(50);
                        }
                        this.mStatus = 1;
                        this.mStatusImage = "LAN_icon_23/ic_green_01.svg";
                        break;
                    case 0: //projetcor is OFF=0
                        this.mStatus = 0;
                        this.mStatusImage = "LAN_icon_23/ic_gray_01.svg";
                        this.monitor.ClearInfo();
                        break;
                    case 2: //power down=2
                        this.mStatus = 2;
                        this.mStatusImage = "LAN_icon_23/ic_poweringoff_01.svg";
                        break;
                    case 3: //warm up=3
                        this.mStatus = 3;
                        this.mStatusImage = "LAN_icon_23/ic_poweringon_01.svg";
                        break;
                }

                // Every continue in this block skips the rest of the round, including UpdateData;
                // values already stored are still pushed by the idle branch at the top.
                if (this.mStatus == 1)
                {
                    //Model is not Combine, ctrl:ReadOSDLockStatus
                    if (!combineModel.Contains(this.mModelName) && !combineModel.Contains(this.mRegulatoryModelName))
                    {
                        BroadcastMsg(_prefix + " SEND ReadOSDLockStatus");
                        this.mOSDLockStatus = this.monitor.ReadOSDLockStatus();
                        BroadcastMsg(_prefix + " RECV ReadOSDLockStatus:" + this.mOSDLockStatus);
                        UpdateData();
                        if (CheckStop()) { continue; }
                    }
                    //ctrl:ReadSystemVersion
                    BroadcastMsg(_prefix + " SEND ReadSystemVersion");
                    this.mSystemVersion = this.monitor.ReadSystemVersion();
                    BroadcastMsg(_prefix + " RECV ReadSystemVersion:" + this.mSystemVersion);
                    if (CheckStop()) { continue; }

                    //ctrl:ReadSerialNumber
                    if (!modelWithoutSerialNumber.Contains(this.mModelName) && !modelWithoutSerialNumber.Contains(this.mRegulatoryModelName))
                    {
                        BroadcastMsg(_prefix + " SEND ReadSerialNumber");
                        this.mSerialNumber = this.monitor.ReadSerialNumber();
                        BroadcastMsg(_prefix + " RECV ReadSerialNumber:" + this.mSerialNumber);
                        if (CheckStop()) { continue; }
                    }

                    //ctrl:ReadSystemVersion
                    BroadcastMsg(_prefix + " SEND ReadSystemVersion");
                    this.mSystemVersion = this.monitor.ReadSystemVersion();
                    BroadcastMsg(_prefix + " RECV ReadSystemVersion:" + this.mSystemVersion);
                    if (CheckStop()) { continue; }


                    //ctrl: ReadInputSource
                    BroadcastMsg(_prefix + " SEND ReadInputSource");
                    string strMsg = this.monitor.ReadInputSource();
                    BroadcastMsg(_prefix + " RECV ReadInputSource:" + strMsg);
                    // The raw reply is converted to a source number and then to a display name; an
                    // empty name keeps the last known input source.
                    strMsg = InputSourceEnumerator.GetString(InputSourceEnumerator.ConvertReadNumber(strMsg));
                    if (strMsg != "") { this.mInputSource = strMsg; }
                    if (DeviceType == DeviceTypeEnum.DeviceType.MivatixProjectorRS232 ||
                            DeviceType == DeviceTypeEnum.DeviceType.MivatixIFPRS232 ||
                            DeviceType == DeviceTypeEnum.DeviceType.MivatixFPRS232 ||
                            DeviceType == DeviceTypeEnum.DeviceType.MivatixCtrlHub)
                    {
                        if (CheckStop()) { continue; }
                        updateMute();
                        if (CheckStop()) { continue; }

                        //Read mTemperature
                        BroadcastMsg(_prefix + " SEND ReadTemperature");
                        value = monitor.ReadTemperature();
                        BroadcastMsg(String.Format("{0} RECV ReadTemperature:{1}", _prefix, value));
                        // A negative value means the read failed, so the last known temperature is
                        // kept.
                        if (value < 0)
                        {

                        }
                        else
                        {
                            this.mTemperature = value.ToString();
                        }

                        if (CheckStop()) { continue; }

                        //ctrl: Read runtime1
                        if ((DateTime.Now - lamp_runtime_deadline).TotalSeconds > 0)
                        {
                            BroadcastMsg(_prefix + " SEND ReadLamp1Hours");
                            value = this.monitor.ReadLampHours(1);
                            BroadcastMsg(String.Format("{0} RECV ReadLamp1Hours:{1}", _prefix, value));
                            if (value < 0)
                            {

                            }
                            else
                            {
                                this.mLamp1Runtime = value.ToString();
                                lamp_runtime_deadline = DateTime.Now.AddSeconds(600);
                            }
                        }
                    }


                    // No stop check precedes updateMute here because updateMute checks before each
                    // of its own reads.
                    if (DeviceType == DeviceTypeEnum.DeviceType.MivatixAIO163LEDRS232)
                    {
                        updateMute();

                        if ((DateTime.Now - lamp_runtime_deadline).TotalSeconds > 0)
                        {
                            BroadcastMsg(_prefix + " SEND ReadLamp1Hours");
                            value = this.monitor.ReadLampHours(1);
                            BroadcastMsg(String.Format("{0} RECV ReadLamp1Hours:{1}", _prefix, value));
                            if (value < 0)
                            {

                            }
                            else
                            {
                                this.mLamp1Runtime = value.ToString();
                                lamp_runtime_deadline = DateTime.Now.AddSeconds(600);
                            }
                        }

                        if (CheckStop()) { continue; }

                    }

                    // The model name is read only while it is empty, so once filled it is never
                    // refreshed. It feeds the combineModel and modelWithoutSerialNumber checks in
                    // later rounds.
                    if (((DeviceType == DeviceTypeEnum.DeviceType.MivatixIFPRS232) ||
                            (DeviceType == DeviceTypeEnum.DeviceType.MivatixFPRS232) ||
                            (DeviceType == DeviceTypeEnum.DeviceType.MivatixCtrlHub)) && this.mModelName == "")
                    {
                        this.mModelName = this.monitor.ReadIFPModelName();
                        if (CheckStop()) { continue; }
                    }


                    //ctrl: Read Temperature Level
                    if (DeviceType == DeviceTypeEnum.DeviceType.MivatixCtrlHub)
                    {

                        //Read mTemperatureLevel
                        BroadcastMsg(_prefix + " SEND ReadTemperatureLevel");
                        this.mTemperatureLevel = this.monitor.ReadTemperatureLevel();
                        BroadcastMsg(_prefix + " RECV ReadTemperatureLevel:" + this.mTemperatureLevel);

                        if (CheckStop()) { continue; }
                    }

                    if (DeviceType == DeviceTypeEnum.DeviceType.MivatixProjectorRS232)
                    {
                        //ctrl: read Active
                        BroadcastMsg(_prefix + " SEND ReadCameraState");
                        string strMsg2 = this.monitor.ReadCameraStatus();
                        BroadcastMsg(_prefix + " RECV ReadCameraState:" + strMsg2);
                        if (CheckStop()) { continue; }

                        // The active focus status is read only when the camera status reply is
                        // exactly "1".
                        if (strMsg2 == "1")
                        {
                            //ctrl: Read ActiveFocusStatus
                            BroadcastMsg(_prefix + " SEND ReadActiveFocusState");
                            string aFStatus = this.monitor.ReadActiveFocusStatus();
                            BroadcastMsg(_prefix + " RECV ReadActiveFocusState:" + aFStatus);
                            this.mActiveFocusStatus = aFStatus;
                            if (CheckStop()) { continue; }
                        }

                        //Read mTemperatureLevel
                        BroadcastMsg(_prefix + " SEND ReadTemperatureLevel");
                        this.mTemperatureLevel = this.monitor.ReadTemperatureLevel();
                        BroadcastMsg(_prefix + " RECV ReadTemperatureLevel:" + this.mTemperatureLevel);

                        if (CheckStop()) { continue; }

                        //ctrl: Read Fan level
                        if ((DateTime.Now - fan_level_deadline).TotalSeconds > 0)
                        {
                            BroadcastMsg(_prefix + " SEND ReadFanLevel");
                            this.mFanLevel = monitor.ReadFanLevel();
                            BroadcastMsg(_prefix + " RECV ReadFanLevel:" + this.mFanLevel);
                            fan_level_deadline = (this.monitor.emptyReturn) ? DateTime.Now.AddSeconds(6) : DateTime.Now.AddSeconds(12);
                            if (CheckStop()) { continue; }
                        }


                        //ctrl: Read Regulatory Model Name
                        if (this.mRegulatoryModelName == "")
                        {
                            BroadcastMsg(_prefix + " SEND ReadRegualtoryModelName");
                            this.mRegulatoryModelName = this.monitor.ReadRegulatoryModelName();
                            BroadcastMsg(_prefix + " RECV ReadRegualtoryModelName:" + this.mRegulatoryModelName);
                        }

                        if (CheckStop()) { continue; }

                    }

                    // Logged as a marker once the on-state reads have finished without a stop.
                    BroadcastMsg(_prefix + " longtail");


                }

                // This runs in every power state that passed verification, not only when the
                // device is on. A null or empty reply falls back to an ARP lookup of the current
                // IpAddress.
                if (IsUpdateMacAddress)
                {
                    BroadcastMsg(_prefix + " SEND GetMacAddress");
                    string strMsg = this.GetMacAddress();
                    BroadcastMsg(_prefix + " RECV GetMacAddress:" + strMsg);
                    if (strMsg == "" || strMsg == null)
                    {
                        BroadcastMsg(_prefix + " Try use ARP GetMacAddress");
                        strMsg = lanlaLia.Tool.IPAddressExtensions.GetMacAddress(this.IpAddress);
                        BroadcastMsg(_prefix + " ARP GetMacAddress:" + strMsg);
                    }
                    this.mMacAddress = strMsg;
                }

                // The connection's accumulated raw history is copied and logged only when it is
                // non-empty.
                rawhistory = this.monitor.rawhistory;
                if (rawhistory != null && rawhistory != "")
                {
                    BroadcastMsg(_prefix + " ReadInfo:" + rawhistory);
                }
                this.UpdateData();
                // The same 6 s or 12 s spacing as the fan deadline, chosen by whether any read
                // this round came back empty.
                endTime = (this.monitor.emptyReturn) ? DateTime.Now.AddSeconds(6) : DateTime.Now.AddSeconds(12); //ctrl:endtime
                // Only while the device is on, ReadInfo is polled about once a second until
                // endTime; SpinUntil with an always-false predicate simply waits the full 1000 ms.
                // A stop request ends this wait within about a second; in other states the idle
                // branch at the top does the waiting.
                while ((this.mStatus == 1) && !this.ShouldStop && (DateTime.Now < endTime))
                {
                    monitor.ReadInfo();
                    rawhistory = this.monitor.rawhistory;
                    SpinWait.SpinUntil(() => false, 1000);
                }
                // Counts rounds that reach this point; rounds ended by continue are not counted.
                // On the 30th, 60th and later counts the counter resets and the connection's raw
                // history is cleared.
                fanx++;
                if (fanx % 30 == 0)
                {
                    fanx = 0;
                    monitor.rawhistory = "";
                }
            }
            // Reached only after RequestTerminate; callers can treat IsExited == 0 as proof that
            // the loop has returned.
            IsStoped = true;
            IsExited = 0;
        }

        /// <summary>
        /// Stop checks between reads go through this so that a pending stop ends the current round
        /// early.
        /// </summary>
        private bool CheckStop()
        {
            return ShouldStop;
        }

        /// <summary>
        /// The connection is marked external only for this call, and afterwards it is set to
        /// monitor mode rather than to whatever mode it was in before. Every wrapper below follows
        /// the same pattern and needs ThreadProc to have created the connection first.
        /// </summary>
        public string SendCommand(string cmd)
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.Read(cmd);
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string ReadTelnetRawResponse(string cmd)
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.ReadTelnet(cmd);
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        /// <summary>
        /// Only On and Off send a command; any other state returns an empty string without
        /// contacting the device.
        /// </summary>
        public string SetPowerState(StateEnum.PowerStates cmd)
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = "";
            if (cmd == StateEnum.PowerStates.On)
            {
                result = this.monitor.SetPowerState(true);
            }
            else if (cmd == StateEnum.PowerStates.Off)
            {
                result = this.monitor.SetPowerState(false);
            }
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }
        public string SetIFPMuteState(StateEnum.MuteStates cmd)
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.SetIFPMuteState(cmd);
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string SetAIO163MuteState(StateEnum.MuteStates cmd)
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.SetAIO163MuteState(cmd);
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string SetOCHubMuteState(StateEnum.MuteStates cmd)
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.SetOCHubMuteState(cmd);
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string SetMuteState(StateEnum.MuteStates cmd)
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.SetMuteState(cmd);
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string SetInputSource(string inptIdx)
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.SetInputSource(inptIdx);
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string GetMacAddress()
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.ReadMacAddress();
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string GetCameraStatus()
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.ReadCameraStatus();
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string StartActiveFocus()
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.StartActiveFocus();
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string GetActiveFocusStatus()
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.ReadActiveFocusStatus();
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string GetSystemVersion()
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.ReadSystemVersion();
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string GetModelName()
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.ReadIFPModelName();
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        /// <summary>
        /// Sends the same query twice and succeeds when the two replies are equal; two nulls or two
        /// empty strings also count as a match. On a mismatch both replies are logged.
        /// </summary>
        public bool VerifyResponse()
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result1 = this.monitor.Read("~00555 1");
            string result2 = this.monitor.Read("~00555 1");
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            bool result = result1 == result2;
            if (!result)
            {
                BroadcastMsg(_prefix + " Verify response fail. First:" + result1 + " Second:" + result2);
            }
            return result;
        }

        public string SetOSDLock(string pw, bool isLock)
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.SetOSDLock(pw, isLock);
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        public string GetSecurityPasswordStatus()
        {
            this.monitor.commandState = AsyncRS232.CommandState.external;
            string result = this.monitor.GetSecurityPasswordStatus();
            this.monitor.commandState = AsyncRS232.CommandState.monitor;
            return result;
        }

        /// <summary>
        /// Asks the shared connection directly, so ThreadProc must already have created it.
        /// </summary>
        internal bool Alive()
        {
            return this.monitor.Alive();
        }
    }
}
