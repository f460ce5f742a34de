/*
 * Presents one networked device to WPF bindings: property setters write into a DeviceModel and
 * raise change notifications, and the Active Focus fields track one calibration run.
 * GotoActiveFocusStatus switches the UI to processing, stops monitoring and runs
 * ProcessActiveFocus on a task. That loop polls the status every 5 s for up to 330 s and turns
 * each numeric code into a localized message through ShowActiveFocusStatusError and
 * UpdateActiveFocusStatusText. On success it fetches before and after pictures over JSON-RPC, then
 * saves the run. A Calibre client is connected by CalibreConnect and polled by a timer callback
 * that re-arms itself.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using lanlaLia.Common;
using lanlaLia.Interface;
using static lanlaLia.Interface.StateEnum;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;

namespace lanlaLia.ViewModel
{
    public partial class DeviceVM : ViewModelBase, IProjItemViewModel
    {

        #region Fields ActiveFocus
        /// <summary>
        /// Active Focus 執行中
        /// </summary>
        private bool _isActiveFocusProcessing = false;
        /// <summary>
        /// Active Focus 是否關閉監控
        /// </summary>
        private bool _isActiveFocusClosed = false;
        /// <summary>
        /// Active Focus 是否顯示錯誤
        /// </summary>
        private bool _isActiveFocusError = false;
        /// <summary>
        /// Active Focus 是否成功
        /// </summary>
        private bool _isActiveFocusSuccess = false;
        /// <summary>
        /// Active Focus 顯示與隱藏
        /// </summary>
        private System.Windows.Visibility _activeFocusStatusVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Active Focus 目前狀態
        /// </summary>
        private ActiveFocusStatusEnums _activeFocusStatus = ActiveFocusStatusEnums.Unknown;
        /// <summary>
        /// Active Focus 狀態訊息(多語系Text)
        /// </summary>
        private string _activeFocusStatusText;
        /// <summary>
        /// Active Focus 狀態訊息(多語系Key)
        /// </summary>
        private string _activeFocusStatusTextKey;
        /// <summary>
        /// Active Focus 狀態錯誤代碼
        /// </summary>
        private string _activeFocusErrorCodeText;
        /// <summary>
        /// Active Focus 按鈕
        /// </summary>
        private string _activeFocusStatusActionText;
        /// <summary>
        /// Active Focus 提示顯示
        /// </summary>
        private string _activeFocusGridViewStatusText = null;
        /// <summary>
        /// ActiveFocus資料暫存VM。
        /// </summary>
        private ActiveFocusVM _afDataContext;
        /// <summary>
        /// ActiveFocus Before Image Base64圖。
        /// </summary>
        private string _base64ActiveFocusBefore;
        /// <summary>
        /// ActiveFocus After Image Base64圖。
        /// </summary>
        private string _base64ActiveFocusAfter;

        #endregion
        #region Fields 設備狀態

        /// <summary>
        /// 投影機燈泡狀態
        /// </summary>
        private ErrorStates _lampStatus = ErrorStates.UnKnown;
        /// <summary>
        /// 投影機溫度狀態
        /// </summary>
        private ErrorStates _temperatureStatus = ErrorStates.UnKnown;
        /// <summary>
        /// 投影機風扇狀態
        /// </summary>
        private ErrorStates _fanStatus = ErrorStates.UnKnown;
        /// <summary>
        /// 投影機靜音狀態
        /// </summary>
        private MuteStates _muteState = MuteStates.AudioVideoMuteOff;

        #endregion

        #region Fields

        /// <summary>
        /// 設置檔名
        /// </summary>
        private const string settingsFileName = "mcsSettings.xml";
        /// <summary>
        /// OPTOMA品牌名稱
        /// </summary>
        public const string BRAND_TEXT_MIVATIX = "Mivatix";
        /// <summary>
        /// 其他品牌名稱
        /// </summary>
        public const string BRAND_TEXT_OTHERS = "Others";
        /// <summary>
        /// 預設DefaultJsonRPCHotLine熱線號碼
        /// </summary>
        public const string DefaultJsonRPCHotLine = "OMS_Hotline#110";
        /// <summary>
        /// 設備資料
        /// </summary>
        private Model.DeviceModel _model;
        /// <summary>
        /// 所屬組別
        /// </summary>
        private GroupVM _parentGroup;
        private SelectGroupVM _selectedGroup;
        private MapDataVM _selectedMapData = null;
        Thread mThread = null;

        /// <summary>
        /// Client for the Active Focus calls (camera status, start, status poll), which are sent
        /// only when the device is not driven through PJLink.
        /// </summary>
        ThreadWithState tws = null;
        /// <summary>
        /// 上次作業時間。
        /// </summary>
        private DateTime _previousTime = DateTime.Now;
        private PJLinkCtrl _pjlinkCtrl = null;
        private System.Threading.Timer _pjlinkGetStatusTimer = null;
        private System.Threading.Timer _pjlinkReConnectTimer = null;
        /// <summary>
        /// Used by ProcessActiveFocus to fetch the before and after pictures; when it is null, a
        /// successful run is saved without pictures.
        /// </summary>
        private JsonRpcCtrl _jsonRpcCtrl = null;
        private CgiCtrl _cgiCtrl = null;
        /// <summary>
        /// Replaced with a new client on each CalibreConnect call and read by the Calibre status
        /// timer callback, which does nothing while it is null.
        /// </summary>
        private AsyncCalibre _calibreClient = null;
        private ViosoRemoteCtrl _viosoRemoteCtrl = null;
        /// <summary>
        /// In the Calibre handler this timer is re-armed as a one-shot (6000 ms due, infinite
        /// period), so each status pass schedules the next one instead of firing periodically.
        /// </summary>
        private System.Threading.Timer _deviceGetStatusTimer = null;
        /// <summary>
        /// 偵測投影機狀態使用Timer(Thread)
        /// </summary>
        private System.Timers.Timer _Timer;
        /// <summary>
        /// 紀錄操作紀錄
        /// </summary>
        private List<TimestampLog> _history_cmd = new List<TimestampLog>();
        private int _h1000PresetIndex = 0;
        /// <summary>
        /// 網頁控管自動偵測Port，找到可用Port後，動態修改。
        /// </summary>
        private int _webPort = Constant.GetInstance().DefaultRemoteControlPort;
        private System.Threading.Timer _webPortDetectTimer = null;
        private System.Threading.Timer _jsonRpcPortDetectTimer = null;
        private object _lockScheduleWorkTableObj { get; set; }
        private Dictionary<ScheduleVM, Worker> _scheduleWorkTable { get; set; }
        /// <summary>
        /// 目前監控連線SN和TWS SN不一致。
        /// </summary>
        private bool _isSnVsTwsSnDifferent = false;
        private object _threadLock = new object();
        private string _lamp1str = "";
        private string _lamp2str = "";
        private string _tempstr = "";
        private string _sigstr = "";
        private string _afStatus = "";
        /// <summary>
        /// 投影機PJLink Auth Password
        /// </summary>
        private string _pjlinkPassword = "";
        /// <summary>
        /// When set, the Calibre status callback returns at once and does not re-arm its timer,
        /// which ends the polling chain.
        /// </summary>
        private bool _Terminate = false;

        private CommandBase _cmdH1000BroadcastTextImage;
        private OCHubSubDeviceVM _ochubSubDevice;
        private Task _subDeviceMonitorTask;
        private int _subDeviceMonitorToken;
        private CommandBase _cmdGetPortStatus;
        private CommandBase _cmdSetPortAuto1Status;
        private CommandBase _cmdSetPortAuto2Status;
        private CommandBase _cmdManualPort;
        private CommandBase _cmdRawCommand;
        private CommandBase _cmdShowOCHubControlDialog;
        private OSDCloneDeviceVM _bindingOSDCloneDevice;
        private bool _isJsonRpcSupport;
        private string _jsonRpcPassword;
        private bool? _isJsonRpcConnected;
        private bool _isJsonRpcPasswordError;
        private bool _isOSDCloneClosed;
        private bool _isOSDExporting;
        private bool _isOSDImporting;
        private Visibility _osdCloneStatusVisibility;
        private OSDCloneResult _osdCloneStatus;
        private string _osdCloneStatusText;
        private bool _isOSDCloneSupport;
        private bool _isSmartCalibrationSupport;
        private bool _isAdvBroadcastSupport;
        private bool _isJsonRpcFeatureSupport;
        private bool? _jsonRpcPortPollingStatus;
        private bool _isJsonRpcNoPassword;
        private ActiveColorUniformityVM _acuDataContext;
        private CameraAutoTuneVM _caDataContext;
        private CommandBase _cmdSendViosoCommand;
        private CommandBase _cmdPlayVioso;
        private CommandBase _cmdPauseVioso;
        private CommandBase _cmdPlayNextVioso;
        private CommandBase _cmdPlayPrevVioso;
        private CommandBase _cmdMuteONVioso;
        private CommandBase _cmdMuteOFFVioso;
        private CommandBase _cmdShowModeON;
        private CommandBase _cmdShowModeOFF;
        private CommandBase _cmdRecalibrateVioso;
        private CommandBase _cmdStopCalibrate;
        private object _subDeviceMonitorLockObj = new object();
        private object _subDevicePollingLockObj = new object();
        
        #endregion

        #region Construct Methods
        /// <summary>
        /// Starts from an empty DeviceModel; both constructors create a fresh tag collection before
        /// Reinit so Reinit can rely on it being non-null.
        /// </summary>
        public DeviceVM()
        {
            this._model = new DeviceModel();
            this.GroupTagColle = new ObservableCollection<GroupTagVM>();
            Reinit();
        }
        /// <summary>
        /// The given model is kept by reference, so every property setter below writes straight
        /// into the caller's DeviceModel.
        /// </summary>
        public DeviceVM(DeviceModel model)
        {
            this._model = model;
            this.GroupTagColle = new ObservableCollection<GroupTagVM>();
            Reinit();
        }

        #endregion

        #region Properties
        public string Name
        {
            get { return this._model.Name; }
            set { this._model.Name = value; this.RaisePropertyChanged("Name"); }
        }
        public string Memo
        {
            get { return this._model.Memo; }
            set { this._model.Memo = value; this.RaisePropertyChanged("Memo"); }
        }
        public string IpAddress
        {
            get { return this._model.IpAddress; }
            // IpAddressValue is computed from this string, so its change is raised here as well,
            // or bindings sorting by the numeric value would go stale.
            set { this._model.IpAddress = value; this.RaisePropertyChanged("IpAddress"); this.RaisePropertyChanged("IpAddressValue"); }
        }
        public int RS232_Port
        {
            get { return this._model.RS232_Port; }
            set { this._model.RS232_Port = value; this.RaisePropertyChanged("RS232_Port"); }
        }
        /// <summary>
        /// Converted again on each read; nothing is cached, so it always follows the current
        /// IpAddress string.
        /// </summary>
        public long IpAddressValue { get { return IPAddressExtensions.IPString2UInt(this.IpAddress); } }
        /// <summary>
        /// Shows only the first address of the list; a null list, an empty list or an empty first
        /// entry all yield "N/A".
        /// </summary>
        public string MacAddressText
        {
            get
            {
                string MacAddress = "";
                if (this._model.MacAddressList != null && this._model.MacAddressList.Count > 0)
                {
                    MacAddress = this._model.MacAddressList.ElementAt(0);
                }
                if (MacAddress == "")
                {
                    MacAddress = "N/A";
                }
                return MacAddress;
            }
        }
        /// <summary>
        /// Returns the model's own list, not a copy, so CalibreConnect's Add lands in the model;
        /// callers that read Count need the model to have a list.
        /// </summary>
        public List<string> MacAddressList
        {
            get { return this._model.MacAddressList; }
        }
        public string SerialNumber
        {
            get
            {
                // A null serial number is replaced with "" in the model itself, without a change
                // notification, so readers never see null.
                if (this._model.SerialNumber == null)
                {
                    this._model.SerialNumber = "";
                }
                return this._model.SerialNumber;
            }
            set
            {
                // Raises a notification only on a real change, so setting the same value again
                // does not refresh bindings.
                if (this._model.SerialNumber != value)
                {
                    this._model.SerialNumber = value;
                    this.RaisePropertyChanged("SerialNumber");
                }
            }
        }

        /// <summary>
        /// 目前監控連線SN和TWS SN不一致。
        /// </summary>
        public bool IsSnVsTwsSnDifferent
        {
            get { return this._isSnVsTwsSnDifferent; }
            set
            {
                if (this._isSnVsTwsSnDifferent != value)
                {
                    this._isSnVsTwsSnDifferent = value;
                    this.RaisePropertyChanged("IsSnVsTwsSnDifferent");
                }
            }
        }

        /// <summary>
        /// Held only in this view model, unlike PJLinkEncryptPassword, which is stored in the
        /// model.
        /// </summary>
        public string PJLinkPassword
        {
            get { return this._pjlinkPassword; }
            set { this._pjlinkPassword = value; this.RaisePropertyChanged("PJLinkPassword"); }
        }
        /// <summary>
        /// 加密PJLink Auth Password
        /// </summary>
        public string PJLinkEncryptPassword
        {
            get { return this._model.PJLinkEncryptPassword; }
            set { this._model.PJLinkEncryptPassword = value; this.RaisePropertyChanged("PJLinkEncryptPassword"); }
        }
        public GroupVM ParentGroup
        {
            get { return this._parentGroup; }
            set { this._parentGroup = value; this.RaisePropertyChanged("ParentGroup"); }
        }
        public SelectGroupVM SelectedGroup
        {
            get { return this._selectedGroup; }
            set { this._selectedGroup = value; this.RaisePropertyChanged("SelectedGroup"); }
        }
        public MapDataVM SelectedMapData
        {
            get { return this._selectedMapData; }
            set { this._selectedMapData = value; this.RaisePropertyChanged("SelectedMapData"); }
        }
        #endregion

        #region Properties ActiveFocus
        /// <summary>
        /// Active Focus 執行中
        /// </summary>
        public bool IsActiveFocusProcessing
        {
            get { return this._isActiveFocusProcessing; }
            set
            {
                // The change is measured before the field is written, so the checkbox logic below
                // can tell a real transition from a repeated set.
                bool isChanged = this._isActiveFocusProcessing != value;
                this._isActiveFocusProcessing = value;
                // When a run stops (true to false) without Success, the row's checkbox is enabled
                // and ticked again; starting a run disables it. Example: a run ending in an error
                // code enables and ticks it, while a run stopped after Success leaves it as it
                // was.
                if (!this._isActiveFocusProcessing && isChanged && this.ActiveFocusStatus != ActiveFocusStatusEnums.Success)
                {
                    this.IsCheckEnabled = true;
                    this.IsChecked = true;
                }
                else if (this._isActiveFocusProcessing)
                {
                    this.IsCheckEnabled = false;
                }
                this.RaisePropertyChanged("IsActiveFocusProcessing");
            }
        }
        /// <summary>
        /// Active Focus 是否關閉監控
        /// </summary>
        public bool IsActiveFocusClosed
        {
            get { return this._isActiveFocusClosed; }
            set
            {
                if (this._isActiveFocusClosed != value)
                {
                    this._isActiveFocusClosed = value;
                    // Closing the Active Focus panel enables and ticks the checkbox; reopening it
                    // (false) disables and unticks it.
                    this.IsCheckEnabled = this._isActiveFocusClosed;
                    this.IsChecked = this._isActiveFocusClosed;
                    if (value)
                    {
                        this.ActiveFocusStatusVisibility = Visibility.Collapsed;
                    }
                    this.RaisePropertyChanged("IsActiveFocusClosed");
                    this.RaisePropertyChanged("ActiveFocusStatusVisibility");
                }
            }
        }
        /// <summary>
        /// Active Focus 是否成功
        /// </summary>
        public bool IsActiveFocusSuccess
        {
            get
            {
                // The getter overwrites the field from ActiveFocusStatus, so the private setter's
                // change test compares against the value of the last read, not the last set.
                this._isActiveFocusSuccess = this.ActiveFocusStatus == ActiveFocusStatusEnums.Success;
                return this._isActiveFocusSuccess;
            }
            private set
            {
                if (this._isActiveFocusSuccess != value)
                {
                    this._isActiveFocusSuccess = value;
                    this.RaisePropertyChanged("IsActiveFocusSuccess");
                    // Setting true forces the status to Success, while setting false leaves the
                    // status as it is.
                    if (this._isActiveFocusSuccess)
                    {
                        this.ActiveFocusStatus = ActiveFocusStatusEnums.Success;
                    }
                }
            }
        }
        /// <summary>
        /// Active Focus 是否顯示錯誤
        /// </summary>
        public bool IsActiveFocusError
        {
            get { return this._isActiveFocusError; }
            set { this._isActiveFocusError = value; this.RaisePropertyChanged("IsActiveFocusError"); }
        }
        /// <summary>
        /// Active Focus 顯示與隱藏
        /// </summary>
        public Visibility ActiveFocusStatusVisibility
        {
            get { return this._activeFocusStatusVisibility; }
            private set { this._activeFocusStatusVisibility = value; this.RaisePropertyChanged("ActiveFocusStatusVisibility"); }
        }
        /// <summary>
        /// Active Focus 目前狀態
        /// </summary>
        public ActiveFocusStatusEnums ActiveFocusStatus
        {
            get { return this._activeFocusStatus; }
            set
            {
                // No change test: every assignment raises all three notifications and the event,
                // even for the same value, and handlers run on the assigning thread, which is a
                // task thread during ProcessActiveFocus.
                this._activeFocusStatus = value;
                this.RaisePropertyChanged("ActiveFocusStatus");
                this.RaisePropertyChanged("ActiveFocusStatusText");
                this.RaisePropertyChanged("IsActiveFocusSuccess");
                this.ActiveFocusStatusChanged?.Invoke(this, this._activeFocusStatus);
            }
        }
        /// <summary>
        /// Active Focus 狀態訊息(多語系Text)
        /// </summary>
        public string ActiveFocusStatusText
        {
            get { return this._activeFocusStatusText; }
            set { this._activeFocusStatusText = value; this.RaisePropertyChanged("ActiveFocusStatusText"); }
        }
        /// <summary>
        /// Active Focus 按鈕
        /// </summary>
        public string ActiveFocusStatusActionText
        {
            get { return this._activeFocusStatusActionText; }
            set
            {
                if (this._activeFocusStatusActionText != value)
                {
                    this._activeFocusStatusActionText = value;
                    this.RaisePropertyChanged("ActiveFocusStatusActionText");
                }
            }
        }
        /// <summary>
        /// Active Focus 提示顯示
        /// </summary>
        public string ActiveFocusGridViewStatusText
        {
            get { return this._activeFocusGridViewStatusText; }
            set { this._activeFocusGridViewStatusText = value; this.RaisePropertyChanged("ActiveFocusGridViewStatusText"); }
        }
        /// <summary>
        /// ActiveFocus資料暫存VM。
        /// </summary>
        public ActiveFocusVM AFDataContext
        {
            get { return this._afDataContext; }
            set
            {
                if (this._afDataContext != value)
                {
                    this._afDataContext = value;
                    this.RaisePropertyChanged("AFDataContext");
                }
            }
        }
        /// <summary>
        /// ActiveFocus Before Image Base64圖。
        /// </summary>
        public string Base64ActiveFocusBefore
        {
            get { return this._base64ActiveFocusBefore; }
            set
            {
                if (this._base64ActiveFocusBefore != value)
                {
                    this._base64ActiveFocusBefore = value;
                    this.RaisePropertyChanged("Base64ActiveFocusBefore");
                }
            }
        }
        /// <summary>
        /// ActiveFocus After Image Base64圖。
        /// </summary>
        public string Base64ActiveFocusAfter
        {
            get { return this._base64ActiveFocusAfter; }
            set
            {
                if (this._base64ActiveFocusAfter != value)
                {
                    this._base64ActiveFocusAfter = value;
                    this.RaisePropertyChanged("Base64ActiveFocusAfter");
                }
            }
        }

        public event ActiveFocusStatusChangedEventDelegate ActiveFocusStatusChanged;
        #endregion

        #region Methods ActiveFocus
        /// <summary>
        /// Returns the raw camera-status reply, or "" when the device uses PJLink;
        /// ShowCameraStatusError interprets that reply.
        /// </summary>
        public string GetCameraStatus()
        {
            if (!this.IsUsePJLink)
            {
                return this.tws.GetCameraStatus();
            }
            return "";
        }

        /// <summary>
        /// Returns the raw start reply, or "" under PJLink; ShowStartActiveFocusFail reads it for
        /// an "F" or "0".
        /// </summary>
        public string StartActiveFocus()
        {
            if (!this.IsUsePJLink)
            {
                return this.tws.StartActiveFocus();
            }
            return "";
        }

        public string GetActiveFocusStatus()
        {
            if (!this.IsUsePJLink)
            {
                string result = this.tws.GetActiveFocusStatus();
                // Each raw poll reply is broadcast on the MONITOR channel before it is returned
                // for parsing.
                BroadcastMsg("MONITOR", "GetActiveFocusStatus", "RECV:" + result);
                return result;
            }
            return "";
        }

        /// <summary>
        /// 等待Active Focus完成，取得校正前後圖片並存檔。
        /// </summary>
        public void ProcessActiveFocus()
        {
            DateTime startTime = DateTime.Now;
            TimeSpan elapsed = DateTime.Now - startTime;
            // The data record is created before polling so its status and end time can be filled
            // in on every path, including timeout.
            ActiveFocusDataModel afData = ActiveFocusDataModel.Create(this.IpAddress, this.Name);
            bool isWaiting;
            do
            {
                // Waits the full 5 s each turn, because the condition never becomes true, so polls
                // are at least 5 s apart.
                SpinWait.SpinUntil(() => false, 5000);
                string afResult = this.GetActiveFocusStatus();
                this.ShowActiveFocusStatusError(afResult);
                elapsed = DateTime.Now - startTime;
                afData.Status = this.ActiveFocusStatus;
                // The loop continues only while the device still reports Processing and less than
                // 330 s have passed. Example: after about 66 polls of 5 s, elapsed reaches 330 s
                // and the loop stops even if the device still reports Processing.
                isWaiting = this.ActiveFocusStatus == ActiveFocusStatusEnums.Processing && elapsed < TimeSpan.FromSeconds(330);
            } while (isWaiting);

            // The timeout is tested before the status, so a run whose last poll lands at or past
            // 330 s is reported as a timeout whatever that poll returned.
            if (elapsed >= TimeSpan.FromSeconds(330))
            {
                this.ShowActiveFocusStatusTimeout();
            }
            else if (this.ActiveFocusStatus == ActiveFocusStatusEnums.Success)
            {
                if (this._jsonRpcCtrl != null)
                {
                    // Blocks this task thread on .Result; pictures are requested only after a
                    // successful connect, and a failed connect leaves both Base64 fields
                    // unchanged.
                    JsonRpcEnumConnectionCode connectCode = this._jsonRpcCtrl.ConnectAsync(this.IpAddress, this.JsonRpcPassword, 3000).Result;
                    if (connectCode == JsonRpcEnumConnectionCode.Success)
                    {
                        // true asks for the picture stored as "before"; the false call below asks
                        // for the "after" one, and each is kept only if its own response
                        // succeeded.
                        JsonRpcResponseModel beforeResponse = this._jsonRpcCtrl.GetPictureAsync(true).Result;
                        if (beforeResponse != null && beforeResponse.Code == JsonRpcEnumConnectionCode.Success)
                        {
                            // The response result is copied and re-keyed
                            // case-insensitively, so "Result" and "result" both match; a missing
                            // key throws KeyNotFoundException.
                            Dictionary<string, string> beforeResult = new Dictionary<string, string>(beforeResponse.result, StringComparer.OrdinalIgnoreCase);
                            this.Base64ActiveFocusBefore = beforeResult["result"];
                            afData.Base64Pic_Before = beforeResult["result"];
                        }
                        JsonRpcResponseModel afterResponse = this._jsonRpcCtrl.GetPictureAsync(false).Result;
                        if (afterResponse != null && afterResponse.Code == JsonRpcEnumConnectionCode.Success)
                        {
                            Dictionary<string, string> afterResult = new Dictionary<string, string>(afterResponse.result, StringComparer.OrdinalIgnoreCase);
                            this.Base64ActiveFocusAfter = afterResult["result"];
                            afData.Base64Pic_After = afterResult["result"];
                        }
                    }
                }
            }
            // Runs after timeout, error and success alike, so a record and a log line derived from
            // it are saved for each run that does not throw.
            afData.EndTime = DateTime.Now;
            SmartCalibrationLogModel logModel = SmartCalibrationLogModel.CreateLog(afData);
            SmartCalibrationFileHelper.Instance.Save(afData);
            SmartCalibrationFileHelper.Instance.Save(logModel);
        }

        public void ShowCameraStatusError(string strError)
        {
            this.IsActiveFocusProcessing = false;
            // Checks are substring tests in order, so a "0" anywhere wins. Example: "10" contains
            // "0" and is shown as a disconnected camera, not as calibrating.
            if (strError.IndexOf("0") >= 0)
            {
                this.UpdateActiveFocusStatusText("str_AFCameraDisconnect");
                this.IsActiveFocusError = true;
            }
            else if (strError.IndexOf("1") >= 0)
            {
                this.UpdateActiveFocusStatusText("str_AFCalibrating");
                this.IsActiveFocusError = false;
            }
            else
            {
                this.UpdateActiveFocusStatusText("str_AFNotSupportFeature");
                this.IsActiveFocusError = true;
            }
        }

        /// <summary>
        /// The order matters: setting processing disables the checkbox first, and reopening the
        /// panel (closed to false) then disables and unticks it before the panel becomes visible.
        /// </summary>
        public void ShowActiveFocusProcessing()
        {
            this.IsActiveFocusProcessing = true;
            this.IsActiveFocusClosed = false;
            this.IsActiveFocusError = false;
            this.ActiveFocusStatusVisibility = Visibility.Visible;
            this.ActiveFocusStatus = ActiveFocusStatusEnums.Processing;
            this.UpdateActiveFocusStatusText("str_AFCalibrating");
        }

        public void ShowStartActiveFocusFail(string afResult)
        {
            this.IsActiveFocusProcessing = false;
            // "F" is tested before "0"; a reply with neither only clears the processing flag and
            // leaves the status and text as they were.
            if (afResult.IndexOf("F") >= 0)
            {
                this.IsActiveFocusProcessing = false;
                this.IsActiveFocusError = true;
                this.ActiveFocusStatusVisibility = Visibility.Visible;
                this.ActiveFocusStatus = ActiveFocusStatusEnums.NonCameraDevice;
                this.UpdateActiveFocusStatusText("str_AFNotSupportFeature");
            }
            else if (afResult.IndexOf("0") >= 0)
            {
                this.IsActiveFocusProcessing = false;
                this.IsActiveFocusError = true;
                this.ActiveFocusStatusVisibility = Visibility.Visible;
                this.ActiveFocusStatus = ActiveFocusStatusEnums.NonCameraDevice;
                this.UpdateActiveFocusStatusText("str_AFEnsureCameraConnect");
            }
        }

        public void ShowActiveFocusStatusSuccess()
        {
            this.ActiveFocusStatus = ActiveFocusStatusEnums.Success;
            this.UpdateActiveFocusStatusText("str_AFSuccess");
            this.IsActiveFocusError = false;
            // After a 5 s pause on a pool task the panel closes itself, so a success message stays
            // visible for about that long.
            Task.Factory.StartNew(() =>
            {
                SpinWait.SpinUntil(() => false, 5000);
                this.CloseActiveFocusState();
            });
        }

        public void ShowActiveFocusStatusError(string strError)
        {
            // Any reply that is not an integer in range parses as Unknown and is reported with the
            // unknown-error text plus the raw reply.
            this.ActiveFocusStatus = this.TryParseAFStatus(strError);
            this.ActiveFocusStatusVisibility = Visibility.Visible;
            // Processing is set true first so the checkbox stays disabled while the status is
            // shown; it is cleared below for every code other than Processing and Success.
            this.IsActiveFocusProcessing = true;
            switch (this.ActiveFocusStatus)
            {
                case ActiveFocusStatusEnums.NonCameraDevice:
                    this.UpdateActiveFocusStatusText("str_AFNotSupportFeature", strError);
                    break;
                case ActiveFocusStatusEnums.Processing:
                    this.UpdateActiveFocusStatusText("str_AFCalibrating");
                    break;
                case ActiveFocusStatusEnums.Success:
                    // Success sets the status a second time and schedules the panel to close, and
                    // processing stays true until CloseActiveFocusState clears it.
                    this.ShowActiveFocusStatusSuccess();
                    break;
                case ActiveFocusStatusEnums.HID_ConnectError:
                case ActiveFocusStatusEnums.UVC_ConnectError:
                case ActiveFocusStatusEnums.ReadInitialFileError:
                case ActiveFocusStatusEnums.GetFocusVauleError:
                case ActiveFocusStatusEnums.Set_ROI_Error:
                case ActiveFocusStatusEnums.Image_Capture_Error:
                    this.UpdateActiveFocusStatusText("str_AFEnsureCameraConnect", strError);
                    break;
                case ActiveFocusStatusEnums.Select_ROI_Error:
                case ActiveFocusStatusEnums.GetFocusPatternError:
                    this.UpdateActiveFocusStatusText("str_AFTakingPictureError", strError);
                    break;
                case ActiveFocusStatusEnums.GetColorWheelSpeedError:
                    this.UpdateActiveFocusStatusText("str_CameraNotSupport3DMode", strError);
                    break;
                case ActiveFocusStatusEnums.GetCeilingRearError:
                case ActiveFocusStatusEnums.Search_ROI_Error:
                    this.UpdateActiveFocusStatusText("str_CameraSearchRoiFail", strError);
                    break;
                case ActiveFocusStatusEnums.TakePictureBeforeError:
                case ActiveFocusStatusEnums.TakePictureAfterError:
                case ActiveFocusStatusEnums.Get_W_RGB_Error:
                case ActiveFocusStatusEnums.Calibration_Failed:
                    this.UpdateActiveFocusStatusText("str_PleaseMakeSureCameraIsConnectedToProjector", strError);
                    break;
                case ActiveFocusStatusEnums.OverExposureError:
                    this.UpdateActiveFocusStatusText("str_PleaseTryToLowerProjectorPower", strError);
                    break;
                case ActiveFocusStatusEnums.W_RGB_Error:
                    this.UpdateActiveFocusStatusText("str_PleaseTryToIncreaseProjectorPower", strError);
                    break;
                case ActiveFocusStatusEnums.Camera_Is_Busy:
                    this.UpdateActiveFocusStatusText("str_CameraIsBusyPleaseConfirmWhetherThereAreOtherPrograms", strError);
                    break;
                case ActiveFocusStatusEnums.Image_Recognition_Error:
                    this.UpdateActiveFocusStatusText("str_ImageRecognitionError", strError);
                    // This must follow UpdateActiveFocusStatusText, which copies the coded status
                    // text into the action text whenever an error code is passed; the dedicated
                    // hint overwrites it.
                    this.ActiveFocusStatusActionText = (string)Application.Current.FindResource("str_AFImageRecognitionError19");
                    break;
                case ActiveFocusStatusEnums.Operation_Does_Not_Support_Lens_Lock:
                    this.UpdateActiveFocusStatusText("str_PleaseDisableLensLockAndTryAgain", strError);
                    break;
                case ActiveFocusStatusEnums.Image_Recognition_Error2:
                    this.UpdateActiveFocusStatusText("str_AutoFocusPicValueDetectionFail", strError);
                    break;
                case ActiveFocusStatusEnums.Calibration_Failed2:
                    this.UpdateActiveFocusStatusText("str_PleaseMakeSureToCalibrateInDarkEnvironment", strError);
                    break;
                case ActiveFocusStatusEnums.Unknown:
                    this.UpdateActiveFocusStatusText("str_ACUUnknownError", strError);
                    break;
                // Codes inside the accepted range that have no case above fall back to the
                // taking-picture error text.
                default:
                    this.UpdateActiveFocusStatusText("str_AFTakingPictureError", strError);
                    break;
            }
            if (this.ActiveFocusStatus != ActiveFocusStatusEnums.Processing && this.ActiveFocusStatus != ActiveFocusStatusEnums.Success)
            {
                // Because the status is not Success here, clearing processing also enables and
                // ticks the row checkbox through the IsActiveFocusProcessing setter.
                this.IsActiveFocusProcessing = false;
                this.IsActiveFocusError = true;
            }
        }

        public void ShowActiveFocusStatusTimeout()
        {
            // The status is set before processing is cleared, so the setter sees a non-Success
            // status and re-enables the checkbox; no error code is passed, so the action text
            // keeps its previous value.
            this.ActiveFocusStatus = ActiveFocusStatusEnums.Unknown;
            this.UpdateActiveFocusStatusText("str_AFProcessTimeOut");
            this.IsActiveFocusError = true;
            this.IsActiveFocusProcessing = false;
        }

        public void CloseActiveFocusState()
        {
            // Closing first enables and ticks the checkbox and collapses the panel; processing is
            // then cleared while the status may still be Success, so the checkbox is not changed
            // twice.
            this.IsActiveFocusClosed = true;
            this.IsActiveFocusProcessing = false;
            this.ActiveFocusStatusVisibility = Visibility.Collapsed;
            this.ActiveFocusStatus = ActiveFocusStatusEnums.Unknown;
            // An empty key clears the status text but leaves the action text, so the last error
            // message stays available to ShowActiveFocusErrorMessage.
            this.UpdateActiveFocusStatusText("");
        }

        public ActiveFocusStatusEnums TryParseAFStatus(string status)
        {
            int statusValue = -1;
            // int.TryParse accepts a sign and surrounding white space and returns false for null.
            // Only -1 through 24 are cast to the enum. Example: "25" or "abc" gives Unknown, and "
            // 7" parses as 7.
            if (int.TryParse(status, out statusValue))
            {
                if (statusValue > 24 || statusValue < -1)
                {
                    return ActiveFocusStatusEnums.Unknown;
                }
                return (ActiveFocusStatusEnums)statusValue;
            }
            return ActiveFocusStatusEnums.Unknown;
        }

        public void UpdateActiveFocusStatusText()
        {
            // Builds the text again from the stored key and error code, so it reflects whatever
            // the resource lookup returns now.
            this.UpdateActiveFocusStatusText(this._activeFocusStatusTextKey, this._activeFocusErrorCodeText);
        }

        /// <summary>
        /// The key and code are stored first so the parameterless overload can rebuild the same
        /// message later.
        /// </summary>
        public void UpdateActiveFocusStatusText(string strKey, string strError = null)
        {
            this._activeFocusStatusTextKey = strKey;
            this._activeFocusErrorCodeText = strError;
            if (strKey == "")
            {
                this.ActiveFocusStatusText = "";
            }
            else if (strError == null)
            {
                this.ActiveFocusStatusText = (string)Application.Current.FindResource(strKey);
            }
            else
            {
                string errorCodeLabel = (string)Application.Current.FindResource("str_ErrorCode");
                // Codes shorter than two characters are padded with zeros and an empty code shows
                // as N/A. Example: "5" becomes "05", so the text ends with "(label05)"; "123" is
                // kept as it is.
                string errorCode = strError == "" ? "N/A" : strError.PadLeft(2, '0');
                string errorCodeText = string.Format("(" + errorCodeLabel + errorCode + ")");
                this.ActiveFocusStatusText = (string)Application.Current.FindResource(strKey) + " " + errorCodeText;
                // The action text is set only on this coded branch, so messages without an error
                // code leave the dialog text unchanged.
                this.ActiveFocusStatusActionText = this.ActiveFocusStatusText;
            }
        }

        public void ShowActiveFocusErrorMessage()
        {
            string title = (string)Application.Current.FindResource("str_ActiveFocus");
            // The dialog shows the action text, which holds the last coded status message or the
            // image-recognition hint, not necessarily the current status text.
            string message = this.ActiveFocusStatusActionText;
            MessageDialog.Show(title, message, false, null);
        }

        public void RetryActiveFocus()
        {
            Task.Factory.StartNew(() =>
            {
                // Runs on a pool task so the calling UI thread is not blocked; the request is
                // tagged with the Menu origin.
                SingletonCmd.Instance.StartActiveFocusSingle(this, CommandFromEnumerator.TypeEnum.Menu.ToString());
            });
        }

        public void GotoActiveFocusStatus()
        {
            // The UI switch happens on the caller's thread before the polling task starts, so the
            // panel shows Processing at once.
            this.ShowActiveFocusProcessing();
            // Status monitoring is stopped before the run starts so its polling does not
            // interleave with the Active Focus polling, and it is restarted once
            // ProcessActiveFocus ends, whether it returns or throws.
            StopMonitor();
            Task.Factory.StartNew(() =>
            {
                try
                {
                    this.ProcessActiveFocus();
                }
                finally
                {
                    StartMonitor(false);
                }
            });
        }
        #endregion

        #region Properties 設備狀態
        /// <summary>
        /// 投影機燈泡狀態
        /// </summary>
        public ErrorStates LampState
        {
            get { return this._lampStatus; }
            set { this._lampStatus = value; this.RaisePropertyChanged("LampState"); }
        }
        /// <summary>
        /// 投影機溫度狀態
        /// </summary>
        public ErrorStates TemperatureState
        {
            get { return this._temperatureStatus; }
            set { this._temperatureStatus = value; this.RaisePropertyChanged("TemperatureState"); }
        }
        /// <summary>
        /// 投影機風扇狀態
        /// </summary>
        public ErrorStates FanState
        {
            get { return this._fanStatus; }
            // FanStatusText depends on this value, so its change is raised here as well.
            set { this._fanStatus = value; this.RaisePropertyChanged("FanState"); this.RaisePropertyChanged("FanStatusText"); }
        }
        /// <summary>
        /// 投影機靜音狀態
        /// </summary>
        public MuteStates MuteState
        {
            get { return this._muteState; }
            set { this._muteState = value; this.RaisePropertyChanged("MuteState"); }
        }
        #endregion

        #region Methods Calibre
        public bool CalibreConnect()
        {
            DateTime startTime = DateTime.Now;
            TimeSpan elapsed = DateTime.Now - startTime;
            // Each call builds a new client that replaces the field, so the status timer then
            // polls this newest connection.
            this._calibreClient = new AsyncCalibre(this.IpAddress, 30000);
            string funcName = "CalibreConnect";
            if (!this._calibreClient.Connect())
            {
                elapsed = DateTime.Now - startTime;
                BroadcastMsg(string.Format("{0} Fail. Time:{1}", funcName, elapsed));
                return false;
            }

            elapsed = DateTime.Now - startTime;
            BroadcastMsg(string.Format("{0} Success. Time:{1}", funcName, elapsed));
            this.IsCalibreConnect = true;
            // The MAC address is read only while the model has none, so reconnecting does not add
            // duplicates; this needs the model's list to exist.
            if (this.MacAddressList.Count == 0)
            {
                startTime = DateTime.Now;
                string macAddress = this._calibreClient.GetMacAddress();
                elapsed = DateTime.Now - startTime;
                BroadcastMsg(string.Format("{0} Read MAC Addr:{1} Time:{2}", funcName, macAddress, elapsed));
                if (string.IsNullOrEmpty(macAddress))
                {
                    // If the device returns no MAC address, one is looked up from the IP address
                    // via ARP, and an address is stored only if one of the two lookups returned a
                    // non-empty value.
                    macAddress = IPAddressExtensions.GetMacAddress(this.IpAddress);
                    BroadcastMsg(string.Format("{0} Get Mac Addr by ARP:{1} {2}", funcName, macAddress, elapsed));
                }
                if (!string.IsNullOrEmpty(macAddress))
                {
                    this.MacAddressList.Add(macAddress);
                }
            }
            return true;
        }

        /// <summary>
        /// One status pass of a Calibre device: its power state ("get on"), reconnecting first if
        /// the port dropped. The timer is re-armed for the next pass while monitoring runs.
        /// </summary>
        private void On_CalibreGetStatus_Timeup(object state)
        {
            // Returns without re-arming the timer, so once the client is gone or termination is
            // requested, no further passes are scheduled.
            if (_calibreClient == null || _Terminate)
                return;
            try
            {
                // An empty string marks the device as offline: either Alive failed or the power
                // query returned nothing.
                string power = _calibreClient.Alive() ? _calibreClient.GetPowerState() : "";
                if (power == "")
                {
                    IsCalibreConnect = false;
                    NetworkErrorImage = "LAN_icon_23/ic_unlinked_errorlist.svg";
                    UpdateUIOffLineStatus();
                }
                else
                {
                    IsCalibreConnect = true;
                    NetworkErrorImage = "";
                    // Only the reply "1" counts as powered on; any other non-empty reply sets
                    // Status to 0. Example: "0" or "2" both give 0.
                    Status = power == "1" ? 1 : 0;
                    UpdateAllErrorImage();
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged, so execution still reaches the re-arm below and
                // polling continues with the next pass.
                LogWriteLine("On_CalibreGetStatus_Timeup", "Exception:" + ex.Message);
            }
            if (!IsStop && !_Terminate)
            {
                // One-shot re-arm with an infinite period: the next pass starts 6 s after this one
                // ends, so passes never overlap however slow the device replies.
                _deviceGetStatusTimer?.Change(6000, Timeout.Infinite);
            }
        }
        #endregion
    }
}
