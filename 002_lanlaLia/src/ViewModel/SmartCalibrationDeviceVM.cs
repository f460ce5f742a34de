/*
 * Holds the smart calibration state of one device by wrapping a DeviceVM and reusing the Active
 * Focus, Active Color Uniformity and Camera Auto Tune sub-view-models the device already owns.
 * CheckSupportState first asks the three SmartCalibrationTasker queues, keyed by the device IP
 * address, whether this device has work running or waiting, then asks the camera status and the
 * JSON-RPC connection result. From those answers it sets the panels, the password messages and
 * whether the row's checkbox can be used. The Start methods create unstarted tasks around the
 * device calls and enqueue them under the same IP address, which the busy checks look up later.
 */
using CsvHelper;
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace lanlaLia.ViewModel {
    public class SmartCalibrationDeviceVM : ViewModelBase {

        /// <summary>
        /// Raised with the new check state only by SetIsChecked when updateParent is true, so an
        /// owner can set the state without hearing its own change back.
        /// </summary>
        public delegate void IsCheckedChangedEventDelegate(SmartCalibrationDeviceVM sender, bool changedState);
        public event IsCheckedChangedEventDelegate IsCheckedChanged;

        /// <summary>
        /// Owned outside this class when passed to the first constructor; Password,
        /// IsShowPasswordError, ClearResult and the Start methods all write through to it.
        /// </summary>
        private DeviceVM _deviceVM;
        private bool _isChecked;
        private bool _isCheckEnabled;
        private string _name;
        private string _password;
        //Active Focus
        private ActiveFocusVM _afDataContext;
        //Active Color Uniformity
        private ActiveColorUniformityVM _acuDataContext;
        //Camera Auto Tune
        private CameraAutoTuneVM _caDataContext;

        private bool _isPasswordCorrect;
        private bool _isWebpagePasswordSupport;
        private bool _isNoPassword;
        private Visibility _webpagePasswordNotSupportVisibility;
        private Visibility _webpagePasswordInputVisibility;
        private Visibility _noPasswordErrorVisibility;
        private CommandBase _cmdTakeCurrentPicture;
        private CommandBase _cmdRetryWebpagePassword;
        private CommandBase _cmdShowAFResultPicture;
        private CommandBase _cmdACUReset;

        /// <summary>
        /// Wraps an existing device, so its password, sub-view-models and stored Active Focus
        /// images are shared with every other holder of that DeviceVM.
        /// </summary>
        public SmartCalibrationDeviceVM(DeviceVM orig) {
            _deviceVM = orig;
            Init();
        }

        /// <summary>
        /// Builds a bare DeviceVM carrying only a name before Init copies its values into this view
        /// model.
        /// </summary>
        public SmartCalibrationDeviceVM(string name) {
            _deviceVM = new DeviceVM();
            _deviceVM.Name = name;
            Init();
        }

        public bool IsChecked {
            get { return _isChecked; }
            // Writes only on a real change, and always through SetIsChecked with updateParent
            // true, so every such change also raises IsCheckedChanged.
            set {
                if (_isChecked != value) {
                    SetIsChecked(value, true);
                }
            }
        }

        public bool IsCheckEnabled {
            get { return _isCheckEnabled; }
            set {
                if (_isCheckEnabled != value) {
                    _isCheckEnabled = value;
                    RaisePropertyChanged("IsCheckEnabled");
                }
            }
        }

        public string Name {
            get { return _name; }
            set {
                if (_name != value) {
                    _name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Password {
            get { return _password; }
            set {
                // The value is copied into the device's JsonRpcPassword, which CheckSupportState
                // passes to ConnectJsonRpcAsync; a new password takes effect on the next support
                // check.
                if (_password != value) {
                    _password = value;
                    _deviceVM.JsonRpcPassword = _password;
                    RaisePropertyChanged("Password");
                }
            }
        }

        public DeviceVM OriginalDevice {
            get { return _deviceVM; }
            private set {
                if (_deviceVM != value) {
                    _deviceVM = value;
                    RaisePropertyChanged("OriginalDevice");
                }
            }
        }

        public ActiveFocusVM AFDataContext {
            get { return _afDataContext; }
            set {
                if (_afDataContext != value) {
                    _afDataContext = value;
                    RaisePropertyChanged("AFDataContext");
                }
            }
        }

        public ActiveColorUniformityVM ACUDataContext {
            get { return _acuDataContext; }
            set {
                if (_acuDataContext != value) {
                    _acuDataContext = value;
                    RaisePropertyChanged("ACUDataContext");
                }
            }
        }

        public CameraAutoTuneVM CADataContext {
            get { return _caDataContext; }
            set {
                if (_caDataContext != value) {
                    _caDataContext = value;
                    RaisePropertyChanged("CADataContext");
                }
            }
        }


        /// <summary>
        /// Stored on the device rather than in a field; the setter raises PropertyChanged even when
        /// the value did not change, so bindings refresh on every assignment.
        /// </summary>
        public bool IsShowPasswordError {
            get {
                return _deviceVM.IsJsonRpcPasswordError;
            }
            set {
                if (_deviceVM.IsJsonRpcPasswordError != value) {
                    _deviceVM.IsJsonRpcPasswordError = value;
                }
                RaisePropertyChanged("IsShowPasswordError");
            }
        }

        public bool IsPasswordCorrect {
            get { return _isPasswordCorrect; }
            set {
                if (_isPasswordCorrect != value) {
                    _isPasswordCorrect = value;
                    RaisePropertyChanged("IsPasswordCorrect");
                }
            }
        }

        public bool IsWebpagePasswordSupport {
            get { return _isWebpagePasswordSupport; }
            set {
                if (_isWebpagePasswordSupport != value) {
                    _isWebpagePasswordSupport = value;
                    RaisePropertyChanged("IsWebpagePasswordSupport");
                }
            }
        }

        public bool IsNoPassword {
            get { return _isNoPassword; }
            set {
                if (_isNoPassword != value) {
                    _isNoPassword = value;
                    RaisePropertyChanged("IsNoPassword");
                }
            }
        }

        public Visibility WebpagePasswordInputVisibility {
            get { return _webpagePasswordInputVisibility; }
            set {
                if (_webpagePasswordInputVisibility != value) {
                    _webpagePasswordInputVisibility = value;
                    RaisePropertyChanged("WebpagePasswordInputVisibility");
                }
            }
        }

        public Visibility WebpagePasswordNotSupportVisibility {
            get { return _webpagePasswordNotSupportVisibility; }
            set {
                if (_webpagePasswordNotSupportVisibility != value) {
                    _webpagePasswordNotSupportVisibility = value;
                    RaisePropertyChanged("WebpagePasswordNotSupportVisibility");
                }
            }
        }

        public Visibility NoPasswordErrorVisibility {
            get { return _noPasswordErrorVisibility; }
            set {
                if (_noPasswordErrorVisibility != value) {
                    _noPasswordErrorVisibility = value;
                    RaisePropertyChanged("NoPasswordErrorVisibility");
                }
            }
        }

        /// <summary>
        /// Each command is created on first read and cached; running it only forwards its key
        /// string to CommandAction. The key spelling matches the property name exactly, so an owner
        /// comparing keys must use "CmdTakCurrentPicture".
        /// </summary>
        public CommandBase CmdTakCurrentPicture {
            get { return _cmdTakeCurrentPicture ?? (_cmdTakeCurrentPicture = new CommandBase(x => ExecuteCommand("CmdTakCurrentPicture"), null)); }
        }

        public CommandBase CmdRetryWebpagePassword {
            get { return _cmdRetryWebpagePassword ?? (_cmdRetryWebpagePassword = new CommandBase(x => ExecuteCommand("CmdRetryWebpagePassword"), null)); }
        }

        public CommandBase CmdShowAFResultPicture {
            get { return _cmdShowAFResultPicture ?? (_cmdShowAFResultPicture = new CommandBase(x => ExecuteCommand("CmdShowAFResultPicture"), null)); }
        }

        public CommandBase CmdACUReset {
            get { return _cmdACUReset ?? (_cmdACUReset = new CommandBase(x => ExecuteCommand("CmdACUReset"), null)); }
        }

        /// <summary>
        /// Set by the owner to handle the four command keys; the bool it returns is ignored, and
        /// while it is null the commands do nothing.
        /// </summary>
        public Func<string, SmartCalibrationDeviceVM, bool> CommandAction { get; set; }


        private void ExecuteCommand(string cmdKey) {
            CommandAction?.Invoke(cmdKey, this);
        }

        /// <summary>
        /// Updates the field and PropertyChanged even when the value is unchanged; pass
        /// updateParent false to skip IsCheckedChanged.
        /// </summary>
        public void SetIsChecked(bool value, bool updateParent) {
           
            _isChecked = value;
            if (updateParent) IsCheckedChanged?.Invoke(this, value);
            RaisePropertyChanged("IsChecked");
        }

        /// <summary>
        /// All three busy checks always run, because each one also disables the checkbox and shows
        /// waiting or calibrating for its own feature. Only when none is busy is the camera status
        /// read; any answer other than "1" marks every feature and the password area as not
        /// supported and ends the check.
        /// </summary>
        public void CheckSupportState() {

            bool isAFBusy = CheckAFIsBusy();
            bool isACUBusy = CheckACUIsBusy();
            bool isCABusy = CheckCAIsBusy();
            if (!isAFBusy && !isACUBusy && !isCABusy) {
                var status = _deviceVM.GetCameraStatus();

                bool isCameraActive = (status == "1") ? true : false;
                LogWriteLine("CheckSupportState", "Get camera status:" + status);
                if (!isCameraActive) {
                    AFDataContext.ShowAFNotSupport();
                    ACUDataContext.ShowACUNotSupport();
                    CADataContext.ShowCANotSupport();
                    ShowWebpagePasswordNotSupport();
                    IsCheckEnabled = false;
                    return;
                }

            }


            // While Active Focus runs, an earlier ACU result is still shown (a finish time other
            // than DateTime.MinValue means ACU has finished once) but the ACU reset is hidden.
            if (isAFBusy) {
                if (ACUDataContext.ACUFinishTime != DateTime.MinValue) {
                    ACUDataContext.ShowACUResult(ACUDataContext.IsACUSuccess, ACUDataContext.ACUStatusCode);
                }
                ACUDataContext.ShowACUReset(false);
            }

            if (isACUBusy) {
                AFDataContext.IsActiveFocusSupport = true;
                AFDataContext.ShowAFTakePicture(false);

                ShowWebpagePasswordCorrect();
                // An Active Focus result is shown only when both the before and after images are
                // non-empty; ClearResult sets both to "" to stop this.
                if (_deviceVM.Base64ActiveFocusBefore != null && _deviceVM.Base64ActiveFocusBefore != "" && _deviceVM.Base64ActiveFocusAfter != null && _deviceVM.Base64ActiveFocusAfter != "") {
                    AFDataContext.ShowAFResult(true);
                }

                

            }

            if (isCABusy) {
                AFDataContext.IsActiveFocusSupport = true;
                AFDataContext.ShowAFTakePicture(false);

                ShowWebpagePasswordCorrect();
                if (_deviceVM.Base64ActiveFocusBefore != null && _deviceVM.Base64ActiveFocusBefore != "" && _deviceVM.Base64ActiveFocusAfter != null && _deviceVM.Base64ActiveFocusAfter != "") {
                    AFDataContext.ShowAFResult(true);
                }

                if (ACUDataContext.ACUFinishTime != DateTime.MinValue) {
                    ACUDataContext.ShowACUResult(ACUDataContext.IsACUSuccess, ACUDataContext.ACUStatusCode);
                }
                ACUDataContext.ShowACUReset(false);
            }

            // The connection step runs only when neither ACU nor CA is busy. For example, with
            // only Active Focus busy it still runs, skips the camera-status requery, and on
            // Success sets IsCheckEnabled back to true.
            if (isACUBusy | isCABusy) {
            } else {

                if (!isAFBusy) {
                    // Reads the camera status a second time, so Active Focus support reflects the
                    // camera at this moment.
                    AFDataContext.IsActiveFocusSupport = (_deviceVM.GetCameraStatus() == "1") ? true : false;
                    if (!AFDataContext.IsActiveFocusSupport) {
                        AFDataContext.ShowAFNotSupport();
                    }
                }
                
                // Reading Result blocks the calling thread until the JSON-RPC connection attempt
                // completes.
                var jrConnectionState = _deviceVM.ConnectJsonRpcAsync(_deviceVM.JsonRpcPassword).Result;
                // Success enables every feature and re-shows whatever AF, ACU and CA results are
                // already stored on the sub-view-models.
                if (jrConnectionState == JsonRpcEnumConnectionCode.Success) {
                    IsCheckEnabled = true;
                    AFDataContext.ShowAFTakePicture(true);
                    ACUDataContext.IsACUSupport = true;
                    ACUDataContext.ShowACUReset(true);
                    CADataContext.ShowCASupport(true);

                    ShowWebpagePasswordCorrect();
                    if (_deviceVM.Base64ActiveFocusBefore!=null && _deviceVM.Base64ActiveFocusBefore!="" && _deviceVM.Base64ActiveFocusAfter != null && _deviceVM.Base64ActiveFocusAfter != "") {
                        AFDataContext.ShowAFResult(true);
                    }
                    if (ACUDataContext.ACUFinishTime != DateTime.MinValue) {
                        ACUDataContext.ShowACUResult(ACUDataContext.IsACUSuccess, ACUDataContext.ACUStatusCode);
                    }
                    if (CADataContext.CAFinishTime != DateTime.MinValue) {
                        CADataContext.ShowCAResult(CADataContext.IsCASuccess, CADataContext.CAStatusCode);
                    }
                } else if (jrConnectionState == JsonRpcEnumConnectionCode.PasswordError) {
                    IsCheckEnabled = false;
                    AFDataContext.ShowAFTakePicture(false);
                    ACUDataContext.ShowACUReset(false);
                    CADataContext.ShowCASupport(false);
                    ShowWebpagePasswordError();


                } else if (_deviceVM.IsJsonRpcNoPassword) {
                    IsCheckEnabled = false;
                    AFDataContext.ShowAFTakePicture(false);
                    ACUDataContext.ShowACUReset(false);
                    CADataContext.ShowCASupport(false);

                    ShowNoPasswordError();

                } else {
                    IsCheckEnabled = false;
                    AFDataContext.ShowAFNotSupport();
                    ACUDataContext.ShowACUNotSupport();
                    CADataContext.ShowCANotSupport();
                    ShowWebpagePasswordNotSupport();

                }
            }
        }

        /// <summary>
        /// Stamps the request time and clears the current image before asking the device for a
        /// 1280x720 picture. The continuation converts the base64 text and only replaces the
        /// displayed image when the conversion gives a non-null image, but it returns the result
        /// either way, so a failed conversion yields null. If the picture task faults, reading
        /// x.Result throws and the returned task faults too.
        /// </summary>
        public Task<ImageSource> TakePictureAsync() {
            string base64Img = "";
            ImageSource retImg = null;
            AFDataContext.TakePictureTime = DateTime.Now;
            AFDataContext.CurrentViewImageSource = null;
            var r = _deviceVM.TakePicture("1280x720").ContinueWith<ImageSource>(x => {
                base64Img = x.Result;
                retImg = ImageConverter.Base64ToImageSource(base64Img);
                if (retImg != null) {
                    AFDataContext.CurrentViewImageSource = retImg;
                }
                return retImg;
            });
            return r;
        }

        /// <summary>
        /// The row is unchecked and disabled and the other two features are closed before queuing,
        /// so the UI is locked as soon as the request is made, not only once the queue runs it.
        /// </summary>
        public void StartActiveFocus() {
            IsChecked = false;
            IsCheckEnabled = false;
            AFDataContext.ShowAFStatusWaitting();
            ACUDataContext.CloseACUStatus();
            CADataContext.CloseCAStatus();
            ACUDataContext.ShowACUReset(false);
            // Created unstarted; it runs only when the Active Focus queue starts it. The flags are
            // reset and AFStartTime stamped inside the task so they mark the actual start rather
            // than the time of queuing.
            var task = new Task(() => {
                try {
                    AFDataContext.IsActiveFocusSuccess = false;
                    AFDataContext.IsActiveFocusError = false;
                    AFDataContext.IsActiveFocusProccessing = false;
                    AFDataContext.AFStartTime = DateTime.Now;
                    SingletonCmd.Instance.StartActiveFocusSingle(_deviceVM, CommandFromEnumerator.TypeEnum.Menu.ToString());
                } catch (Exception ex) {
                    LogWriteLine("StartActiveFocus", "Exception:" + ex.Message);
                }
                // Going through the IsChecked setter here raises IsCheckedChanged from the task's
                // thread when the value changes.
                IsChecked = true;
                IsCheckEnabled = true;
                ACUDataContext.ShowACUReset(true);
            });
            // The IP address is the device ID the busy checks search for, so CheckAFIsBusy reports
            // this device busy while the task waits or runs.
            SmartCalibrationTasker.ActiveFocusQueue.Enqueue(new SmartCalibrationTaskModel(task, _deviceVM.IpAddress));
        }

        /// <summary>
        /// Unlike Active Focus, the row is not disabled here; the x and y values are passed
        /// unchanged to StartACUAsync.
        /// </summary>
        public void StartActiveColorUniformity(int x, int y) {
            _deviceVM.CloseActiveFocusState();
            CADataContext.CloseCAStatus();
            AFDataContext.ShowAFTakePicture(false);
            var task = new Task(() => {
                try {
                    // The continuation sets IsChecked and IsCheckEnabled before reading r.Result,
                    // so they are restored even when the ACU call faults; the rethrown error then
                    // surfaces through Wait and is logged.
                    _deviceVM.StartACUAsync(x, y).ContinueWith(r => {
                        IsChecked = true;
                        IsCheckEnabled = true;
                        var result = r.Result;
                    }).Wait();
                } catch (Exception ex) {
                    LogWriteLine("StartActiveColorUniformity", "Exception:" + ex.Message);
                }
                // Runs after both success and logged failure, giving the take-picture action back
                // once ACU is done.
                AFDataContext.ShowAFTakePicture(true);
            });
            SmartCalibrationTasker.ActiveColorUniformityQueue.Enqueue(new SmartCalibrationTaskModel(task, _deviceVM.IpAddress));
        }


        /// <summary>
        /// Not queued, so the busy checks never see a reset in progress; the method returns at once
        /// and re-enables the row when the device call completes.
        /// </summary>
        public void StartResetActiveColorUniformity() {
            IsCheckEnabled = false;
            var task = _deviceVM.StartResetACUAsync().ContinueWith(r => {
                IsCheckEnabled = true;
                var result = r.Result;
            });

        }



        /// <summary>
        /// The threshold defaults to 200 and is passed unchanged to StartCAAsync. Focus and ACU
        /// states are closed and their actions hidden first, so no other calibration can be started
        /// from this row while tuning waits.
        /// </summary>
        public void StartCameraAutoTune(int threshold = 200) {
            IsChecked = false;
            IsCheckEnabled = false;
            CADataContext.ShowCAWaiting();
            _deviceVM.CloseActiveFocusState();
            ACUDataContext.CloseACUStatus();
            AFDataContext.ShowAFTakePicture(false);
            ACUDataContext.ShowACUReset(false);
            var task = new Task(() => {
                try {
                    // As with ACU, IsChecked and IsCheckEnabled are restored in the continuation
                    // before r.Result can rethrow, and the error is logged by the catch.
                    _deviceVM.StartCAAsync(threshold).ContinueWith(r => {
                        IsChecked = true;
                        IsCheckEnabled = true;
                        var result = r.Result;
                    }).Wait();
                } catch (Exception ex) {
                    LogWriteLine("StartCameraAutoTune", "Exception:" + ex.Message);
                }
                AFDataContext.ShowAFTakePicture(true);
                ACUDataContext.ShowACUReset(true);
            });

            // Queued under the IP address that CheckCAIsBusy looks up.
            SmartCalibrationTasker.CameraAutoTuneQueue.Enqueue(new SmartCalibrationTaskModel(task, _deviceVM.IpAddress));
        }
        #region Private Methods

        /// <summary>
        /// Empties the stored before and after images and sets the status to Unknown, so the next
        /// CheckSupportState has no Active Focus result to show, then clears each panel's results.
        /// </summary>
        public void ClearResult() {
            _deviceVM.Base64ActiveFocusAfter = "";
            _deviceVM.Base64ActiveFocusBefore = "";
            _deviceVM.ActiveFocusStatus = DeviceVM.ActiveFocusStatusEnums.Unknown;
            _deviceVM.IsActiveFocusError = false;
            _deviceVM.IsActiveFocusProcessing = false;
            AFDataContext.ClearAFResult();
            ACUDataContext.ClearACUResult();
            CADataContext.ClearCAResult();
        }

        /// <summary>
        /// Order matters: AFDataContext must be taken from the device before its processing flag is
        /// copied into it. The status event is subscribed here, so every constructor path listens
        /// to the device. Setting IsChecked to false does nothing on a new instance, since the
        /// field already starts false.
        /// </summary>
        private void Init() {
            IsChecked = false;
            IsCheckEnabled = true;
            Name = _deviceVM.Name;
            Password = _deviceVM.JsonRpcPassword;
            AFDataContext = _deviceVM.AFDataContext;
            AFDataContext.IsActiveFocusProccessing = _deviceVM.IsActiveFocusProcessing;
            _deviceVM.ActiveFocusStatusChanged += On_Device_ActiveFocusStatusChanged;
            ShowWebpagePasswordNotSupport();
            ACUDataContext = _deviceVM.ACUDataContext;
            CADataContext = _deviceVM.CADataContext;
        }

        /// <summary>
        /// A running task only disables the row, while a queued one also shows the waiting state;
        /// both return true.
        /// </summary>
        private bool CheckAFIsBusy() {
            var isProcess = SmartCalibrationTasker.ActiveFocusQueue.CheckIsProcessingByDeviceID(_deviceVM.IpAddress);
            if (isProcess) {
                IsCheckEnabled = false;
                AFDataContext.IsActiveFocusSupport = true;
                return true;
            }
            var item = SmartCalibrationTasker.ActiveFocusQueue.FindInQueueByDeviceID(_deviceVM.IpAddress);
            if (item != null) {
                IsCheckEnabled = false;
                AFDataContext.IsActiveFocusSupport = true;
                AFDataContext.ShowAFStatusWaitting();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Running shows calibrating and queued shows waiting, and either case marks ACU as
        /// supported and disables the row.
        /// </summary>
        private bool CheckACUIsBusy() {
            var isProcess = SmartCalibrationTasker.ActiveColorUniformityQueue.CheckIsProcessingByDeviceID(_deviceVM.IpAddress);
            if (isProcess) {
                IsCheckEnabled = false;
                ACUDataContext.IsACUSupport = true;
                ACUDataContext.ShowACUCalibrating();
                return true;
            }
            var item = SmartCalibrationTasker.ActiveColorUniformityQueue.FindInQueueByDeviceID(_deviceVM.IpAddress);
            if (item != null) {
                IsCheckEnabled = false;
                ACUDataContext.IsACUSupport = true;
                ACUDataContext.ShowACUWaiting();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as the ACU check, applied to the Camera Auto Tune queue and panel.
        /// </summary>
        private bool CheckCAIsBusy() {
            var isProcess = SmartCalibrationTasker.CameraAutoTuneQueue.CheckIsProcessingByDeviceID(_deviceVM.IpAddress);
            if (isProcess) {
                IsCheckEnabled = false;
                CADataContext.IsCASupport = true;
                CADataContext.ShowCACalibrating();
                return true;
            }
            var item = SmartCalibrationTasker.CameraAutoTuneQueue.FindInQueueByDeviceID(_deviceVM.IpAddress);
            if (item != null) {
                IsCheckEnabled = false;
                CADataContext.IsCASupport = true;
                CADataContext.ShowCAWaiting();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The four Show methods set the same seven properties into four exclusive states; here
        /// only the not-supported message is visible.
        /// </summary>
        private void ShowWebpagePasswordNotSupport() {
            IsWebpagePasswordSupport = false;
            IsShowPasswordError = false;
            IsPasswordCorrect = false;
            WebpagePasswordInputVisibility = Visibility.Collapsed;
            WebpagePasswordNotSupportVisibility = Visibility.Visible;
            IsNoPassword = false;
            NoPasswordErrorVisibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Every password message and the input are collapsed, with the correct flag set.
        /// </summary>
        private void ShowWebpagePasswordCorrect() {
            IsWebpagePasswordSupport = true;
            IsPasswordCorrect = true;
            WebpagePasswordInputVisibility = Visibility.Collapsed;
            WebpagePasswordNotSupportVisibility = Visibility.Collapsed;
            IsShowPasswordError = false;
            IsNoPassword = false;
            NoPasswordErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the input together with the error flag, which is also written to the device's
        /// IsJsonRpcPasswordError.
        /// </summary>
        private void ShowWebpagePasswordError() {
            IsWebpagePasswordSupport = true;
            IsShowPasswordError = true;
            IsPasswordCorrect = false;
            WebpagePasswordInputVisibility = Visibility.Visible;
            WebpagePasswordNotSupportVisibility = Visibility.Collapsed;
            IsNoPassword = false;
            NoPasswordErrorVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows only the no-password message; webpage password support is marked false.
        /// </summary>
        private void ShowNoPasswordError() {
            IsWebpagePasswordSupport = false;
            IsShowPasswordError = false;
            IsPasswordCorrect = false;
            WebpagePasswordInputVisibility = Visibility.Collapsed;
            WebpagePasswordNotSupportVisibility = Visibility.Collapsed;
            IsNoPassword = true;
            NoPasswordErrorVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Flips the check state and back through the setter, so the value ends unchanged but
        /// IsCheckedChanged fires twice; for example true goes to false and then to true again.
        /// </summary>
        private void UpdateOperationEnable() {
            IsChecked = !IsChecked;
            IsChecked = !IsChecked;
        }

        /// <summary>
        /// Broadcasts lines shaped like "ip name &lt;MONITOR&gt; &lt;SmartCalibration&gt;
        /// [method]:message" through SingletonCmd.
        /// </summary>
        private void LogWriteLine(string method, string str) {
            string deviceID = _deviceVM.IpAddress;
            string device_name = _deviceVM.Name;
            SingletonCmd.Instance.BroadcastMsg(deviceID + " " + device_name + " <MONITOR> <SmartCalibration> [" + method + "]:" + str);
        }
        #endregion

        #region Device Events
        /// <summary>
        /// Every status change is shown on the Active Focus panel; only statuses other than the
        /// enum default and Unknown also trigger UpdateOperationEnable to notify the owner.
        /// </summary>
        private void On_Device_ActiveFocusStatusChanged(DeviceVM sender, DeviceVM.ActiveFocusStatusEnums status) {
            AFDataContext.ShowAFStatus(status);
            if (status != default(DeviceVM.ActiveFocusStatusEnums) && status != DeviceVM.ActiveFocusStatusEnums.Unknown) {
                UpdateOperationEnable();
            }
        }
        #endregion
    }
}
