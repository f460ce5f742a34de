using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// JSON-RPC, OSD clone, ACU, camera auto-tune, H1000 (CGI), VIOSO and PJLink search part of
    /// DeviceVM.
    /// </summary>
    public partial class DeviceVM : ViewModelBase, IProjItemViewModel
    {
        public delegate void ActiveFocusStatusChangedEventDelegate(DeviceVM sender, ActiveFocusStatusEnums status);

        /// <summary>
        /// Camera auto-tune result codes as the device reports them (0 to 12, cast directly by
        /// CameraAutoTuneVM.TryParseCAStatus); Unknown is set by the app.
        /// </summary>
        public enum CAStatusEnums
        {
            Processing = 0,
            Success = 1,
            Unknown = 13,
        }

        /// <summary>
        /// Regulatory model names whose web page is opened by web control.
        /// </summary>
        public static readonly HashSet<string> WebControlModelSet = new HashSet<string>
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

        private int _pjlinkSearchResponseCount = 0;

        #region Properties JsonRpc
        public bool IsJsonRpcSupport
        {
            get { return _isJsonRpcSupport; }
            set { if (_isJsonRpcSupport != value) { _isJsonRpcSupport = value; RaisePropertyChanged("IsJsonRpcSupport"); } }
        }
        public string JsonRpcPassword
        {
            get { return _jsonRpcPassword; }
            set { if (_jsonRpcPassword != value) { _jsonRpcPassword = value; RaisePropertyChanged("JsonRpcPassword"); } }
        }
        /// <summary>
        /// 加密JsonRpc Password
        /// </summary>
        public string JsonRpcEncryptPassword
        {
            get { return _model.JsonRpcEncryptPassword; }
            set { _model.JsonRpcEncryptPassword = value; RaisePropertyChanged("JsonRpcEncryptPassword"); }
        }
        public bool? IsJsonRpcConnected
        {
            get { return _isJsonRpcConnected; }
            set { if (_isJsonRpcConnected != value) { _isJsonRpcConnected = value; RaisePropertyChanged("IsJsonRpcConnected"); } }
        }
        public bool IsJsonRpcPasswordError
        {
            get { return _isJsonRpcPasswordError; }
            set { if (_isJsonRpcPasswordError != value) { _isJsonRpcPasswordError = value; RaisePropertyChanged("IsJsonRpcPasswordError"); } }
        }
        public bool IsJsonRpcNoPassword
        {
            get { return _isJsonRpcNoPassword; }
            set { if (_isJsonRpcNoPassword != value) { _isJsonRpcNoPassword = value; RaisePropertyChanged("IsJsonRpcNoPassword"); } }
        }
        /// <summary>
        /// Whether the JSON-RPC port answered the last hourly probe (null before the first one).
        /// </summary>
        public bool? JsonRpcPortPollingStatus
        {
            get { return _jsonRpcPortPollingStatus; }
            set { if (_jsonRpcPortPollingStatus != value) { _jsonRpcPortPollingStatus = value; RaisePropertyChanged("JsonRpcPortPollingStatus"); } }
        }
        #endregion

        #region Properties OSD Clone / Smart Calibration
        public bool IsOSDCloneSupport
        {
            get { return _isOSDCloneSupport; }
            set { if (_isOSDCloneSupport != value) { _isOSDCloneSupport = value; RaisePropertyChanged("IsOSDCloneSupport"); } }
        }
        public bool IsOSDExporting
        {
            get { return _isOSDExporting; }
            set { _isOSDExporting = value; RaisePropertyChanged("IsOSDExporting"); RaisePropertyChanged("WorkingStatus"); }
        }
        public bool IsOSDImporting
        {
            get { return _isOSDImporting; }
            set { _isOSDImporting = value; RaisePropertyChanged("IsOSDImporting"); RaisePropertyChanged("WorkingStatus"); }
        }
        public OSDCloneResult OSDCloneStatus
        {
            get { return _osdCloneStatus; }
            set { _osdCloneStatus = value; RaisePropertyChanged("OSDCloneStatus"); RaisePropertyChanged("WorkingStatus"); }
        }
        public string OSDCloneStatusText
        {
            get { return _osdCloneStatusText; }
            set { _osdCloneStatusText = value; RaisePropertyChanged("OSDCloneStatusText"); }
        }
        public Visibility OSDCloneStatusVisibility
        {
            get { return _osdCloneStatusVisibility; }
            set { _osdCloneStatusVisibility = value; RaisePropertyChanged("OSDCloneStatusVisibility"); }
        }
        public OSDCloneDeviceVM BindingOSDCloneDevice
        {
            get { return _bindingOSDCloneDevice; }
            set { _bindingOSDCloneDevice = value; RaisePropertyChanged("BindingOSDCloneDevice"); }
        }
        public ActiveColorUniformityVM ACUDataContext
        {
            get { return _acuDataContext; }
            set { if (_acuDataContext != value) { _acuDataContext = value; RaisePropertyChanged("ACUDataContext"); } }
        }
        public CameraAutoTuneVM CADataContext
        {
            get { return _caDataContext; }
            set { if (_caDataContext != value) { _caDataContext = value; RaisePropertyChanged("CADataContext"); } }
        }
        #endregion

        #region Methods JsonRpc
        /// <summary>
        /// Connects (or reconnects) the JSON-RPC control port with the given password and updates
        /// the connection, password and support flags from the result; without a password the
        /// stored one is used. A fixed key that is not the device's own password (isDevicePassword
        /// false) is neither kept nor reported as a password error.
        /// </summary>
        public Task<JsonRpcEnumConnectionCode> ConnectJsonRpcAsync(string pw = null, bool isDevicePassword = true)
        {
            pw = pw ?? JsonRpcPassword ?? "";
            if (_jsonRpcCtrl == null)
            {
                _jsonRpcCtrl = new JsonRpcCtrl();
            }
            JsonRpcCtrl ctrl = _jsonRpcCtrl;
            BroadcastMsg("MONITOR", "ConnectJsonRpcAsync", "Connect");
            return ctrl.ConnectAsync(IpAddress, pw ?? "").ContinueWith(x =>
            {
                JsonRpcEnumConnectionCode code = x.Result;
                BroadcastMsg("MONITOR", "ConnectJsonRpcAsync", "Connect result:" + code.ToString());
                IsJsonRpcConnected = code == JsonRpcEnumConnectionCode.Success;
                if (isDevicePassword)
                    IsJsonRpcPasswordError = code == JsonRpcEnumConnectionCode.PasswordError;
                IsJsonRpcNoPassword = ctrl.IsNoPassword;
                // A password error still proves that the device speaks JSON-RPC.
                if (code == JsonRpcEnumConnectionCode.Success || code == JsonRpcEnumConnectionCode.PasswordError)
                {
                    IsJsonRpcSupport = true;
                    JsonRpcPortPollingStatus = true;
                }
                if (code == JsonRpcEnumConnectionCode.Success)
                {
                    IsOSDCloneSupport = CheckJsonRpcFunction(JsonRpcEnumFunction.OSDCloneExport) != false
                                        && CheckJsonRpcFunction(JsonRpcEnumFunction.OSDCloneImport) != false;
                    // The hot line is the OC hub's fixed password, not the user's.
                    if (isDevicePassword && pw != DefaultJsonRPCHotLine)
                    {
                        JsonRpcPassword = pw ?? "";
                        JsonRpcEncryptPassword = string.IsNullOrEmpty(pw) ? "" : DataProtectionHelper.EncryptData(pw);
                    }
                }
                return code;
            });
        }

        public void CloseJsonRpc()
        {
            _jsonRpcCtrl?.Close();
            _jsonRpcCtrl = null;
            IsJsonRpcConnected = null;
        }

        /// <summary>
        /// null when the device did not send a function table, otherwise whether it lists func.
        /// </summary>
        public bool? CheckJsonRpcFunction(JsonRpcEnumFunction func)
        {
            return _jsonRpcCtrl?.CheckFunctionSupport(func);
        }

        public bool? CheckOsdImportSupport(string regName)
        {
            return _jsonRpcCtrl?.CheckOsdImportSupport(regName);
        }

        /// <summary>
        /// Reads the regulatory model name over telnet ("F" when the device refuses the query); a
        /// CGI device, or one with no telnet link (PJLink, Calibre, VIOSO), answers what it holds.
        /// </summary>
        public Task<string> GetRegulatoryModelNameAsync()
        {
            return Task.Run(() =>
            {
                if (IsUseCgi || tws == null)
                {
                    return RegulatoryModelName;
                }
                string name = GetRegulatoryModelName() ?? "";
                return name.Replace("OK", "").Trim();
            });
        }

        public Task<string> GetSystemVersionAsync()
        {
            return Task.Run(() =>
            {
                if (IsUseCgi || tws == null)
                {
                    return SystemVersion;
                }
                string version = GetSystemVersion() ?? "";
                return version.Replace("OK", "").Trim();
            });
        }

        /// <summary>
        /// Reads the screen orientation and resolution (advanced broadcast); false when the device
        /// is not connected or does not answer.
        /// </summary>
        public Task<bool> GetPortraitModeStatusAsync()
        {
            return Task.Run(() =>
            {
                if (_jsonRpcCtrl == null || IsJsonRpcConnected != true)
                    return false;
                JsonRpcResponseModel resp = _jsonRpcCtrl.GetPortraitModeStatusAsync().Result;
                if (resp == null || resp.Code != JsonRpcEnumConnectionCode.Success)
                    return false;
                PortraitModeStatusModel status = new PortraitModeStatusModel();
                status.OrientationString = GetJsonRpcResult(resp, "Orientation");
                status.ResolutionString = GetJsonRpcResult(resp, "Resolution");
                ScreenOrientation = status.Orientation;
                ScreenResolution = status.ResolutionString;
                return true;
            });
        }

        /// <summary>
        /// Sends an advanced broadcast; null when JSON-RPC is not connected.
        /// </summary>
        public JsonRpcResponseModel SendAdvBroadcast(BroadcastRequestModel request)
        {
            if (_jsonRpcCtrl == null || IsJsonRpcConnected != true)
                return null;
            return _jsonRpcCtrl.SendAdvBroadcastAsync(request).Result;
        }

        private static string GetJsonRpcResult(JsonRpcResponseModel resp, string key = "result")
        {
            // Keys are matched without regard to case, as the Active Focus pictures are read.
            if (resp != null && resp.result != null)
            {
                foreach (var pair in resp.result)
                {
                    if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                        return pair.Value ?? "";
                }
            }
            return "";
        }
        #endregion

        #region Methods OSD Clone
        /// <summary>
        /// Exports the OSD settings of the device. The result's ExportResult tells Success or Fail.
        /// </summary>
        public Task<OSDDataVM> OSDCloneAsync()
        {
            ShowOSDCloneStatus(OSDCloneResult.Exporting, true);
            return Task.Run(() =>
            {
                OSDDataVM data = new OSDDataVM();
                data.ExportTime = DateTime.Now;
                data.ModelName = RegulatoryModelName;
                data.SystemVersion = SystemVersion;
                data.ExportResult = OSDCloneResult.Fail;
                try
                {
                    if (_jsonRpcCtrl == null || IsJsonRpcConnected != true)
                    {
                        ConnectJsonRpcAsync(JsonRpcPassword).Wait();
                    }
                    if (IsJsonRpcConnected == true)
                    {
                        JsonRpcResponseModel resp = _jsonRpcCtrl.GetOSDCloneAsync().Result;
                        string osd = GetJsonRpcResult(resp);
                        if (resp != null && resp.Code == JsonRpcEnumConnectionCode.Success && osd != "" && osd.ToUpper() != "F")
                        {
                            data.Base64Data = osd;
                            string model = GetJsonRpcResult(resp, "model");
                            string version = GetJsonRpcResult(resp, "version");
                            if (model != "") data.ModelName = model;
                            if (version != "") data.SystemVersion = version;
                            data.ExportResult = OSDCloneResult.Success;
                        }
                        LogWriteLine("OSDCloneAsync", "Result:" + data.ExportResult, CommandFromEnumerator.TypeEnum.Menu);
                    }
                }
                catch (Exception ex)
                {
                    LogWriteLine("OSDCloneAsync", "Exception:" + ex.Message, CommandFromEnumerator.TypeEnum.Menu);
                }
                ShowOSDCloneStatus(data.ExportResult, true);
                return data;
            });
        }

        /// <summary>
        /// Imports OSD settings (base64 from an export) into the device.
        /// </summary>
        public Task<OSDCloneResult> OSDImportAsync(string pw, string base64Data, string modelName, string systemVersion)
        {
            ShowOSDCloneStatus(OSDCloneResult.Importing, false);
            return Task.Run(() =>
            {
                OSDCloneResult result = OSDCloneResult.Fail;
                try
                {
                    if (_jsonRpcCtrl == null || IsJsonRpcConnected != true)
                    {
                        ConnectJsonRpcAsync(pw).Wait();
                    }
                    if (IsJsonRpcConnected == true)
                    {
                        JsonRpcResponseModel resp = _jsonRpcCtrl.SetOSDCloneAsync(base64Data, modelName, systemVersion).Result;
                        string status = GetJsonRpcResult(resp, "Status").ToUpper();
                        if (resp != null && resp.Code == JsonRpcEnumConnectionCode.Success && resp.error == null && status != "F" && status != "FAIL")
                        {
                            result = OSDCloneResult.Success;
                        }
                        LogWriteLine("OSDImportAsync", "Result:" + result + " " + (resp?.RawString ?? "NULL"), CommandFromEnumerator.TypeEnum.Menu);
                    }
                }
                catch (Exception ex)
                {
                    LogWriteLine("OSDImportAsync", "Exception:" + ex.Message, CommandFromEnumerator.TypeEnum.Menu);
                }
                ShowOSDCloneStatus(result, false);
                return result;
            });
        }

        /// <summary>
        /// Imports the data that the bound OSD clone row imported last, again.
        /// </summary>
        public void RetryOSDClone()
        {
            OSDCloneDeviceVM cloneDevice = BindingOSDCloneDevice;
            if (cloneDevice != null && cloneDevice.LastImportData != null)
            {
                cloneDevice.OSDImportAsync(cloneDevice.LastImportData);
            }
        }

        public void CloseOSDCloneStatus()
        {
            _isOSDCloneClosed = true;
            OSDCloneStatusVisibility = Visibility.Collapsed;
            OSDCloneStatus = OSDCloneResult.Unknown;
            OSDCloneStatusText = "";
        }

        private void ShowOSDCloneStatus(OSDCloneResult status, bool isExport)
        {
            _isOSDCloneClosed = false;
            IsOSDExporting = isExport && status == OSDCloneResult.Exporting;
            IsOSDImporting = !isExport && status == OSDCloneResult.Importing;
            OSDCloneStatus = status;
            OSDCloneStatusVisibility = Visibility.Visible;
            string key = status == OSDCloneResult.Success ? "str_Successfully"
                       : (status == OSDCloneResult.Exporting ? "str_FileExporting"
                       : (status == OSDCloneResult.Importing ? "str_FileImporting" : "str_Error"));
            Application.Current?.Dispatcher.Invoke(() =>
            {
                OSDCloneStatusText = Application.Current.TryFindResource(key) as string ?? status.ToString();
            });
        }
        #endregion

        #region Methods ACU / Camera auto-tune
        /// <summary>
        /// Runs Active Color Uniformity at the target point and shows its result in ACUDataContext.
        /// </summary>
        public Task<bool> StartACUAsync(int x, int y)
        {
            ACUDataContext.ShowACUCalibrating();
            ACUDataContext.ACUStartTime = DateTime.Now;
            ACUDataModel acuData = ACUDataModel.Create(IpAddress, Name, x, y);
            return Task.Run(() =>
            {
                string code = "";
                try
                {
                    JsonRpcResponseModel target = _jsonRpcCtrl.SetACUTargetAsync(x, y).Result;
                    LogWriteLine("StartACUAsync", "SetACUTarget:" + (target?.RawString ?? "NULL"), CommandFromEnumerator.TypeEnum.Menu);
                    JsonRpcResponseModel resp = _jsonRpcCtrl.StartACUAsync().Result;
                    LogWriteLine("StartACUAsync", "Recv:" + (resp?.RawString ?? "NULL"), CommandFromEnumerator.TypeEnum.Menu);
                    code = GetJsonRpcResult(resp, "Status");
                    if (code == "") code = GetJsonRpcResult(resp);
                }
                catch (Exception ex)
                {
                    LogWriteLine("StartACUAsync", "Exception:" + ex.Message, CommandFromEnumerator.TypeEnum.Menu);
                }
                if (code == "") code = "-1";
                ACUDataContext.ACUFinishTime = DateTime.Now;
                ACUDataContext.ShowACUStatus(code);
                acuData.EndTime = DateTime.Now;
                acuData.ResultCode = code;
                acuData.IsSuccess = code == "1";
                acuData.IsError = code != "1";
                SaveSmartCalibrationLog(SmartCalibrationLogModel.CreateLog(acuData), () => SmartCalibrationFileHelper.Instance.Save(acuData));
                return code == "1";
            });
        }

        /// <summary>
        /// Resets the Active Color Uniformity correction of the device.
        /// </summary>
        public Task<bool> StartResetACUAsync()
        {
            return Task.Run(() =>
            {
                try
                {
                    JsonRpcResponseModel resp = _jsonRpcCtrl.ResetACUAsync().Result;
                    LogWriteLine("StartResetACUAsync", "Recv:" + (resp?.RawString ?? "NULL"), CommandFromEnumerator.TypeEnum.Menu);
                    if (resp != null && resp.Code == JsonRpcEnumConnectionCode.Success)
                    {
                        ACUDataContext.ClearACUResult();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    LogWriteLine("StartResetACUAsync", "Exception:" + ex.Message, CommandFromEnumerator.TypeEnum.Menu);
                }
                return false;
            });
        }

        /// <summary>
        /// Runs the camera auto-tune (shutter and gain) and shows its result in CADataContext.
        /// </summary>
        public Task<bool> StartCAAsync(int threshold)
        {
            CADataContext.ShowCACalibrating();
            CADataContext.CAStartTime = DateTime.Now;
            CameraAutoTuneDataModel caData = CameraAutoTuneDataModel.Create(IpAddress, Name, threshold);
            return Task.Run(() =>
            {
                string code = "";
                try
                {
                    JsonRpcResponseModel resp = _jsonRpcCtrl.CameraAutoTuneAsync(threshold).Result;
                    LogWriteLine("StartCAAsync", "Recv:" + (resp?.RawString ?? "NULL"), CommandFromEnumerator.TypeEnum.Menu);
                    code = GetJsonRpcResult(resp, "Status");
                    if (code == "") code = GetJsonRpcResult(resp);
                }
                catch (Exception ex)
                {
                    LogWriteLine("StartCAAsync", "Exception:" + ex.Message, CommandFromEnumerator.TypeEnum.Menu);
                }
                if (code == "") code = "-1";
                CADataContext.CAFinishTime = DateTime.Now;
                CADataContext.ShowCAResult(code == "1", code);
                caData.EndTime = DateTime.Now;
                caData.ResultCode = code;
                caData.IsSuccess = code == "1";
                caData.IsError = code != "1";
                SaveSmartCalibrationLog(SmartCalibrationLogModel.CreateLog(caData), () => SmartCalibrationFileHelper.Instance.Save(caData));
                return code == "1";
            });
        }

        /// <summary>
        /// The log is created first, since it gives the data record its LogID.
        /// </summary>
        private void SaveSmartCalibrationLog(SmartCalibrationLogModel log, Action saveData)
        {
            try
            {
                saveData();
                SmartCalibrationFileHelper.Instance.Save(log);
            }
            catch (Exception ex)
            {
                LogWriteLine("SaveSmartCalibrationLog", "Exception:" + ex.Message, CommandFromEnumerator.TypeEnum.Menu);
            }
        }

        /// <summary>
        /// Takes a camera frame at the given resolution; the result is the picture in base64
        /// ("" when none came back).
        /// </summary>
        public Task<string> TakePicture(string resolution)
        {
            return Task.Run(() =>
            {
                try
                {
                    _jsonRpcCtrl.SetCameraResolutionAsync(resolution).Wait();
                    JsonRpcResponseModel resp = _jsonRpcCtrl.TakePictureAsync().Result;
                    return GetJsonRpcResult(resp);
                }
                catch (Exception ex)
                {
                    LogWriteLine("TakePicture", "Exception:" + ex.Message, CommandFromEnumerator.TypeEnum.Menu);
                }
                return "";
            });
        }
        #endregion

        #region Methods CGI (H1000)
        /// <summary>
        /// Creates the CGI client and reads the device information; the result is whether the
        /// device answered.
        /// </summary>
        public Task<bool> CgiConnect()
        {
            _cgiCtrl?.Close();
            _cgiCtrl = new CgiCtrl(IpAddress);
            CgiCtrl cgi = _cgiCtrl;
            return Task.Run(() =>
            {
                CgiResponseModel version = cgi.GetSoftwareVersionAsync().Result;
                bool isConnected = version.ResponseCode == CgiEnumResponseCode.Success;
                BroadcastMsg("MONITOR", "CgiConnect", "Connect result:" + version.ResponseCode);
                IsCgiConnect = isConnected;
                if (!isConnected)
                {
                    return false;
                }
                SystemVersion = ParseCgiValue(version.RawString);
                CgiResponseModel regName = cgi.GetRegulatoryModelName().Result;
                if (regName.ResponseCode == CgiEnumResponseCode.Success)
                {
                    RegulatoryModelName = ParseCgiValue(regName.RawString);
                }
                if (MacAddressList.Count == 0)
                {
                    CgiResponseModel mac = cgi.GetMacAddress().Result;
                    string macAddress = mac.ResponseCode == CgiEnumResponseCode.Success ? ParseCgiValue(mac.RawString) : "";
                    if (string.IsNullOrEmpty(macAddress))
                    {
                        macAddress = IPAddressExtensions.GetMacAddress(IpAddress);
                    }
                    if (!string.IsNullOrEmpty(macAddress))
                    {
                        MacAddressList.Add(macAddress);
                    }
                }
                return true;
            });
        }

        /// <summary>
        /// One status pass of a CGI device: mute, temperatures, fan and preset. The timer is re-armed
        /// for the next pass while monitoring runs.
        /// </summary>
        private void On_CgiGetStatus_Timeup(object state)
        {
            if (_cgiCtrl == null || _Terminate)
                return;
            try
            {
                CgiResponseModel mute = _cgiCtrl.GetMuteStatus().Result;
                if (mute.ResponseCode != CgiEnumResponseCode.Success)
                {
                    IsCgiConnect = false;
                    NetworkErrorImage = "LAN_icon_23/ic_unlinked_errorlist.svg";
                    UpdateUIOffLineStatus();
                }
                else
                {
                    IsCgiConnect = true;
                    NetworkErrorImage = "";
                    Status = 1;
                    bool isMute = ParseCgiValue(mute.RawString) == "1";
                    MuteState = isMute ? StateEnum.MuteStates.AVmuteOn : StateEnum.MuteStates.AVmuteOff;
                    MuteStatus = isMute ? "AV mute" : "OFF";

                    CgiResponseModel temp = _cgiCtrl.GetAmbientTemperature().Result;
                    if (temp.ResponseCode == CgiEnumResponseCode.Success)
                    {
                        Temperature = ParseCgiValue(temp.RawString);
                        UpdateTemperatureStatus("0");
                    }
                    CgiResponseModel fan = _cgiCtrl.GetFanSpeed(1).Result;
                    if (fan.ResponseCode == CgiEnumResponseCode.Success)
                    {
                        FanSpeedText = ParseCgiValue(fan.RawString);
                        UpdateFanStatus("0");
                    }
                    CgiResponseModel preset = _cgiCtrl.GetPresetIndex().Result;
                    if (preset.ResponseCode == CgiEnumResponseCode.Success && int.TryParse(ParseCgiValue(preset.RawString), out int presetIndex))
                    {
                        H1000PresetIndex = presetIndex;
                    }
                    UpdateAllErrorImage();
                }
            }
            catch (Exception ex)
            {
                LogWriteLine("On_CgiGetStatus_Timeup", "Exception:" + ex.Message);
            }
            if (!IsStop && !_Terminate)
            {
                _deviceGetStatusTimer?.Change(6000, Timeout.Infinite);
            }
        }

        /// <summary>
        /// CGI replies are url-encoded ("val=..&amp;avl=.."); the value of "val" is returned, or the
        /// whole reply when it has none.
        /// </summary>
        private static string ParseCgiValue(string raw)
        {
            if (string.IsNullOrEmpty(raw))
                return "";
            var values = System.Web.HttpUtility.ParseQueryString(raw.Trim());
            return (values["val"] ?? raw).Trim();
        }

        private string CgiResultText(CgiResponseModel resp)
        {
            return resp != null && resp.ResponseCode == CgiEnumResponseCode.Success ? "OK" : "F";
        }

        public void OpenH1000Preview()
        {
            try
            {
                Process.Start($"http://{IpAddress}");
            }
            catch (Exception ex)
            {
                LogWriteLine("OpenH1000Preview", "Exception:" + ex.Message, CommandFromEnumerator.TypeEnum.Menu);
            }
        }

        public string SetH1000LogoState(bool isOn, string cmdFrom)
        {
            DateTime sendTime = DateTime.Now;
            CgiResponseModel resp = _cgiCtrl.SetLogoState(isOn).Result;
            string result = CgiResultText(resp);
            BroadcastMsg(cmdFrom, "SetH1000LogoState", (isOn ? "ON" : "OFF") + " RECV:" + result);
            HistoryManager.InsertHistory(cmdFrom, this, "Logo " + (isOn ? "ON" : "OFF"), sendTime, DateTime.Now, result == "OK");
            return result;
        }

        /// <summary>
        /// Asks for a PNG file and uploads it as the H1000 logo.
        /// </summary>
        public string UploadH1000Logo(string cmdFrom)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "PNG|*.png";
            if (dlg.ShowDialog() != true)
                return "";
            return UploadH1000LogoFile(dlg.FileName, cmdFrom);
        }

        /// <summary>
        /// Uploads a logo as UploadH1000Logo does and then turns the logo on.
        /// </summary>
        public string UploadH1000LogoAutoOn(string cmdFrom)
        {
            string result = UploadH1000Logo(cmdFrom);
            if (result == "OK")
            {
                result = SetH1000LogoState(true, cmdFrom);
            }
            return result;
        }

        private string UploadH1000LogoFile(string fileName, string cmdFrom)
        {
            DateTime sendTime = DateTime.Now;
            CgiResponseModel resp = _cgiCtrl.UploadLogoImage(fileName).Result;
            string result = CgiResultText(resp);
            BroadcastMsg(cmdFrom, "UploadH1000Logo", Path.GetFileName(fileName) + " RECV:" + result);
            HistoryManager.InsertHistory(cmdFrom, this, "Upload logo", sendTime, DateTime.Now, result == "OK");
            return result;
        }

        /// <summary>
        /// The H1000 blank function toggles, so it is sent only when the state differs from mute.
        /// </summary>
        public string SetH1000MuteState(bool mute, string cmdFrom)
        {
            DateTime sendTime = DateTime.Now;
            CgiResponseModel state = _cgiCtrl.GetMuteStatus().Result;
            string result = CgiResultText(state);
            if (result == "OK" && (ParseCgiValue(state.RawString) == "1") != mute)
            {
                result = CgiResultText(_cgiCtrl.SetAVMute().Result);
            }
            if (result == "OK")
            {
                MuteState = mute ? StateEnum.MuteStates.AVmuteOn : StateEnum.MuteStates.AVmuteOff;
            }
            BroadcastMsg(cmdFrom, "SetH1000MuteState", (mute ? "ON" : "OFF") + " RECV:" + result);
            HistoryManager.InsertHistory(cmdFrom, this, "AV mute " + (mute ? "ON" : "OFF"), sendTime, DateTime.Now, result == "OK");
            return result;
        }

        /// <summary>
        /// The H1000 shows a broadcast text as its logo: the text is drawn to a PNG, uploaded and
        /// the logo turned on.
        /// </summary>
        public string BroadcastH1000Message(string message, string cmdFrom)
        {
            string path = Path.Combine(Path.GetTempPath(), "lanlaLia_broadcast_" + IpAddress.Replace('.', '_') + ".png");
            using (Font font = new Font("Arial", 48))
            {
                Text2ImageTool.DrawText(message, font, System.Drawing.Color.White, 1920, path);
            }
            string result = UploadH1000LogoFile(path, cmdFrom);
            if (result == "OK")
            {
                result = SetH1000LogoState(true, cmdFrom);
            }
            return result;
        }

        public void ShowBroadcastTextImageInput()
        {
            var dlg = new BroadcastTextInputDialog();
            dlg.Owner = Application.Current.MainWindow;
            if (dlg.ShowDialog() == true)
            {
                string text = dlg.TXTBOX_BroadcastText.Text;
                Task.Run(() => BroadcastH1000Message(text, CommandFromEnumerator.TypeEnum.Menu.ToString()));
            }
        }

        public string SwitchPreset(string presetIdx)
        {
            CgiResponseModel resp = _cgiCtrl.SetPreset(presetIdx).Result;
            string result = CgiResultText(resp);
            if (result == "OK" && int.TryParse(presetIdx, out int idx))
            {
                H1000PresetIndex = idx;
            }
            return result;
        }
        #endregion

        #region Methods PJLink
        /// <summary>
        /// Sends the power command over PJLink (1 on, 0 off); the reply comes back through
        /// CommandResponseReceived.
        /// </summary>
        public void SetPowerStatus(StateEnum.PowerStates cmd, string cmdFrom)
        {
            int status = cmd == StateEnum.PowerStates.On ? 1 : 0;
            _pjlinkCtrl?.SetPowerStatus(status, cmdFrom);
        }

        /// <summary>
        /// Opens a PJLink connection to read the device information while adding it.
        /// IsPJLinkConnected becomes false on a failed connect and true once the information
        /// queries have been answered.
        /// </summary>
        public void BeginGetPJLinkSearchInformation()
        {
            ClearPJLinkSearchConnection();
            IsPJLinkConnected = null;
            _pjlinkSearchResponseCount = 0;
            _pjlinkCtrl = new PJLinkCtrl();
            _pjlinkCtrl.Connected += On_PJLinkSearch_Connected;
            _pjlinkCtrl.CommandResponseReceived += On_PJLinkSearch_CommandResponseReceived;
            _pjlinkCtrl.BeginConnect(IpAddress, PJLinkPassword);
        }

        public void ClearPJLinkSearchConnection()
        {
            if (_pjlinkCtrl != null)
            {
                _pjlinkCtrl.Connected -= On_PJLinkSearch_Connected;
                _pjlinkCtrl.CommandResponseReceived -= On_PJLinkSearch_CommandResponseReceived;
                _pjlinkCtrl.Close();
                _pjlinkCtrl = null;
            }
        }

        private void On_PJLinkSearch_Connected(PJLinkCtrl sender, PJLinkEnumConnectionCode code)
        {
            BroadcastMsg("MONITOR", "PJLinkSearchConnected", "Connect result:" + code.ToString());
            IsPJLinkPasswordError = code == PJLinkEnumConnectionCode.PasswordError;
            if (code == PJLinkEnumConnectionCode.Success)
            {
                sender.GetDeviceName("Search");
                sender.GetManufactureName("Search");
                sender.GetProductName("Search");
                sender.GetClassInformation("Search");
            }
            else
            {
                IsPJLinkConnected = false;
            }
        }

        private void On_PJLinkSearch_CommandResponseReceived(PJLinkCtrl sender, PJLinkResponse resp)
        {
            On_PJLinkCtrl_CommandResponseReceived(sender, resp);
            if (resp.RequestCommand.Tag == "Search" && Interlocked.Increment(ref _pjlinkSearchResponseCount) == 4)
            {
                IsPJLinkConnected = !IsPJLinkPasswordError;
            }
        }

        /// <summary>
        /// "0" shows green (no error) and "1" orange (warning). Any other value shows red and also
        /// sets the lamp error image.
        /// </summary>
        private void UpdateLampStatus(string lampError)
        {
            if (lampError == "0")
            {
                LampErrorImage = "";
                LampImage = "LAN_icon_23/ic_green_01.svg";
                LampState = StateEnum.ErrorStates.NoError;
            }
            else if (lampError == "1")
            {
                LampErrorImage = "";
                LampImage = "LAN_icon_23/ic_orange_01.svg";
                LampState = StateEnum.ErrorStates.Warning;
            }
            else
            {
                LampErrorImage = "LAN_icon_23/ic_red_01.svg";
                LampImage = "LAN_icon_23/ic_red_01.svg";
                LampState = StateEnum.ErrorStates.Error;
            }
        }

        /// <summary>
        /// Same rule as UpdateLampStatus, for the temperature indicator.
        /// </summary>
        private void UpdateTemperatureStatus(string temperatureError)
        {
            if (temperatureError == "0")
            {
                TempErrorImage = "";
                TempImage = "LAN_icon_23/ic_green_01.svg";
                TemperatureState = StateEnum.ErrorStates.NoError;
            }
            else if (temperatureError == "1")
            {
                TempErrorImage = "";
                TempImage = "LAN_icon_23/ic_orange_01.svg";
                TemperatureState = StateEnum.ErrorStates.Warning;
            }
            else
            {
                TempErrorImage = "LAN_icon_23/ic_red_01.svg";
                TempImage = "LAN_icon_23/ic_red_01.svg";
                TemperatureState = StateEnum.ErrorStates.Error;
            }
        }
        #endregion

        #region Methods VIOSO
        /// <summary>
        /// Connects the VIOSO remote control port; the device shows on (Status 1) when it answers
        /// and off-line otherwise.
        /// </summary>
        public void ViosoConnect()
        {
            ViosoRemoteCtrl ctrl = _viosoRemoteCtrl;
            ctrl.Connect(IpAddress, ViosoRemoteCtrl.DEFAULT_PORT).ContinueWith(x =>
            {
                BroadcastMsg("MONITOR", "ViosoConnect", "Connect result:" + x.Result);
                if (x.Result)
                {
                    NetworkErrorImage = "";
                    Status = 1;
                }
                else
                {
                    NetworkErrorImage = "LAN_icon_23/ic_unlinked_errorlist.svg";
                    UpdateUIOffLineStatus();
                }
            });
        }
        #endregion

        #region WOL
        /// <summary>
        /// Wake-on-LAN: sends the magic packet (6 x 0xFF, then 16 x the MAC) as a UDP broadcast.
        /// </summary>
        private static class WOLTool
        {
            public static void WakeUp(string macAddress, int port)
            {
                string hex = macAddress.Replace(":", "").Replace("-", "").Replace(".", "").Trim();
                if (hex.Length != 12)
                    return;
                byte[] mac = new byte[6];
                for (int i = 0; i < 6; i++)
                {
                    mac[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
                }
                byte[] packet = new byte[6 + 16 * 6];
                for (int i = 0; i < 6; i++)
                {
                    packet[i] = 0xFF;
                }
                for (int i = 0; i < 16; i++)
                {
                    Buffer.BlockCopy(mac, 0, packet, 6 + i * 6, 6);
                }
                using (UdpClient client = new UdpClient())
                {
                    client.EnableBroadcast = true;
                    client.Send(packet, packet.Length, new IPEndPoint(IPAddress.Broadcast, port));
                }
            }
        }
        #endregion
    }
}
