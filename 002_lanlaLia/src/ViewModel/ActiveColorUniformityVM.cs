/*
 * Holds the bindable state for a panel that shows whether the ACU run is unsupported, waiting,
 * calibrating or finished, and turns a returned status code into localized messages. Callers drive
 * it through the Show… methods. Each of those methods sets a group of flags and Visibility
 * properties together, so one panel state is visible at a time. A finished run goes from
 * ShowACUStatus to ShowACUResult, which parses the code with TryParseACUStatus and looks up text
 * through the static GetStatusErrorText and GetACUStatusActionText helpers. Both bound commands go
 * through ExecuteCommand, which handles the key locally and then passes it on to the CommandAction
 * callback.
 */
using System;
using System.Windows;
using lanlaLia.Common;
using lanlaLia.View;
using lanlaLia.UIClass;
using static lanlaLia.ViewModel.DeviceVM;

namespace lanlaLia.ViewModel
{

    public class ActiveColorUniformityVM : ViewModelBase
    {
        //Fields
        private bool _isACUSupport;
        private bool _isACUResetEnabled;
        private bool _isACUWaiting;
        private bool _isACUProcessing;
        private bool _isACUSuccess;
        private bool _isACUError;

        private string _acuStatusCode;
        private string _acuStatusText;
        private string _acuStatusActionText;
        /// <summary>
        /// Parsed form of _acuStatusCode; ShowACUResult sets the two together so the raw string and
        /// the enum stay consistent.
        /// </summary>
        private ACUStatusEnums _acuStatusErrorCode;

        // 狀態顯示區塊 Visibility
        private Visibility _acuNotSupportVisibility;
        private Visibility _acuResetVisibility;
        private Visibility _acuResultVisibility;
        private Visibility _acuStatusTextVisibility;

        /// <summary>
        /// Each DateTime is paired with a display string; the string is rebuilt inside the DateTime
        /// setter, so assign the DateTime and not the text field.
        /// </summary>
        private DateTime _acuStartTime;
        private DateTime _acuFinishTime;
        private string _acuStartTimeText;
        private string _acuFinishTimeText;

        /// <summary>
        /// Starts as true in Init; the Show… methods for waiting, calibrating and status set it to
        /// false, and CloseACUStatus sets it back to true.
        /// </summary>
        private bool _isACUClosed;

        #region 控制項按鈕命令綁定

        /// <summary>
        /// Created lazily on first read through the ?? assignment, so bindings that read the
        /// property repeatedly get the same CommandBase instance; the command parameter x is
        /// ignored and only the fixed key reaches ExecuteCommand.
        /// </summary>
        private CommandBase _cmdShowACUErrorMessage;
        /// <summary>
        /// 顯示 ACU 錯誤訊息 事件綁定
        /// </summary>
        public CommandBase CmdShowACUErrorMessage => _cmdShowACUErrorMessage ?? (_cmdShowACUErrorMessage = new CommandBase((x) => ExecuteCommand("CmdShowACUErrorMessage")));

        private CommandBase _cmdCloseStatus;
        /// <summary>
        /// 關閉 ACU 狀態 事件綁定
        /// </summary>
        public CommandBase CmdCloseStatus => _cmdCloseStatus ?? (_cmdCloseStatus = new CommandBase((x) => ExecuteCommand("CmdCloseStatus")));


        #endregion

        /// <summary>
        /// Callback to the owning view, called after local handling with the command key and this
        /// instance; its bool result is discarded by ExecuteCommand.
        /// </summary>
        public Func<string, ActiveColorUniformityVM, bool> CommandAction { get; set; }

        //Property
        public bool IsACUResetEnabled
        {
            get { return _isACUResetEnabled; }
            set
            {
                // Notifies only when the value actually changes, so assigning the current value
                // again raises no PropertyChanged; every property below follows the same guard.
                if (_isACUResetEnabled != value)
                {
                    _isACUResetEnabled = value;
                    RaisePropertyChanged(nameof(IsACUResetEnabled));//C#6.0寫法
                }
            }

        }

        public bool IsACUWaiting
        {
            get { return _isACUWaiting; }
            set
            {
                if (_isACUWaiting != value)
                {
                    _isACUWaiting = value;
                    RaisePropertyChanged(nameof(IsACUWaiting));//C#6.0寫法
                }
            }

        }

        public bool IsACUProcessing
        {
            get { return _isACUProcessing; }
            set
            {
                if (_isACUProcessing != value)
                {
                    _isACUProcessing = value;
                    RaisePropertyChanged(nameof(IsACUProcessing));//C#6.0寫法
                }
            }

        }

        public bool IsACUSupport
        {
            get { return _isACUSupport; }
            set
            {
                if (_isACUSupport != value)
                {
                    _isACUSupport = value;
                    RaisePropertyChanged(nameof(IsACUSupport));//C#6.0寫法
                }
            }

        }

        public string ACUStatusCode
        {
            get { return _acuStatusCode; }
            set
            {
                if (_acuStatusCode != value)
                {
                    _acuStatusCode = value;
                    RaisePropertyChanged(nameof(ACUStatusCode));//C#6.0寫法
                }
            }
        }
        /// <summary>
        /// Set from TryParseACUStatus in ShowACUResult, so it holds Unknown for codes that are not
        /// numeric or fall outside -1..21.
        /// </summary>
        public ACUStatusEnums ACUStatusErrorCode
        {
            get { return _acuStatusErrorCode; }
            set
            {
                if (_acuStatusErrorCode != value)
                {
                    _acuStatusErrorCode = value;
                    RaisePropertyChanged(nameof(ACUStatusErrorCode));//C#6.0寫法
                }
            }
        }
        public string ACUStatusText
        {
            get { return _acuStatusText; }
            set
            {
                if (_acuStatusText != value)
                {
                    _acuStatusText = value;
                    RaisePropertyChanged(nameof(ACUStatusText));//C#6.0寫法
                }
            }
        }
        public string ACUStatusActionText
        {
            get { return _acuStatusActionText; }
            set
            {
                if (_acuStatusActionText != value)
                {
                    _acuStatusActionText = value;
                    RaisePropertyChanged(nameof(ACUStatusActionText));//C#6.0寫法
                }
            }
        }

        public bool IsACUError
        {
            get { return _isACUError; }
            set
            {
                if (_isACUError != value)
                {
                    _isACUError = value;
                    RaisePropertyChanged(nameof(IsACUError));//C#6.0寫法
                }
            }
        }
        public bool IsACUSuccess
        {
            get { return _isACUSuccess; }
            set
            {
                if (_isACUSuccess != value)
                {
                    _isACUSuccess = value;
                    RaisePropertyChanged(nameof(IsACUSuccess));//C#6.0寫法
                }
            }
        }
        public bool IsACUClosed
        {
            get { return _isACUClosed; }
            set
            {
                if (_isACUClosed != value)
                {
                    _isACUClosed = value;
                    RaisePropertyChanged(nameof(IsACUClosed));//C#6.0寫法
                }
            }
        }

        public Visibility ACUNotSupportVisibility
        {
            get { return _acuNotSupportVisibility; }
            set
            {
                if (_acuNotSupportVisibility != value)
                {
                    _acuNotSupportVisibility = value;
                    RaisePropertyChanged(nameof(ACUNotSupportVisibility));//C#6.0寫法
                }
            }
        }
        public Visibility ACUResetVisibility
        {
            get { return _acuResetVisibility; }
            set
            {
                if (_acuResetVisibility != value)
                {
                    _acuResetVisibility = value;
                    RaisePropertyChanged(nameof(ACUResetVisibility));//C#6.0寫法
                }
            }
        }
        public Visibility ACUStatusTextVisibility
        {
            get { return _acuStatusTextVisibility; }
            set
            {
                if (_acuStatusTextVisibility != value)
                {
                    _acuStatusTextVisibility = value;
                    RaisePropertyChanged(nameof(ACUStatusTextVisibility));//C#6.0寫法
                }
            }
        }
        public Visibility ACUResultVisibility
        {
            get { return _acuResultVisibility; }
            set
            {
                if (_acuResultVisibility != value)
                {
                    _acuResultVisibility = value;
                    RaisePropertyChanged(nameof(ACUResultVisibility));//C#6.0寫法
                }
            }
        }

        public DateTime ACUStartTime
        {
            get { return _acuStartTime; }
            set
            {
                if (_acuStartTime != value)
                {
                    _acuStartTime = value;
                    RaisePropertyChanged(nameof(ACUStartTime));//C#6.0寫法
                    // The formatted text is refreshed only when the DateTime changes; assigning
                    // the same time again leaves ACUStartTimeText untouched.
                    ACUStartTimeText = CulturesHelper.GetLocalDateTimeFormat(_acuStartTime, true, true, false, false);
                }
            }
        }
        public DateTime ACUFinishTime
        {
            get { return _acuFinishTime; }
            set
            {
                if (_acuFinishTime != value)
                {
                    _acuFinishTime = value;
                    RaisePropertyChanged(nameof(ACUFinishTime));//C#6.0寫法
                    // Same rule as the start time: ACUFinishTimeText follows ACUFinishTime only
                    // through this setter.
                    ACUFinishTimeText = CulturesHelper.GetLocalDateTimeFormat(_acuFinishTime, true, true, false, false);
                }
            }
        }
        public string ACUStartTimeText
        {
            get { return _acuStartTimeText; }
            set
            {
                if (_acuStartTimeText != value)
                {
                    _acuStartTimeText = value;
                    RaisePropertyChanged(nameof(ACUStartTimeText));//C#6.0寫法
                }
            }
        }
        public string ACUFinishTimeText
        {
            get { return _acuFinishTimeText; }
            set
            {
                if (_acuFinishTimeText != value)
                {
                    _acuFinishTimeText = value;
                    RaisePropertyChanged(nameof(ACUFinishTimeText));//C#6.0寫法
                }
            }
        }

        //Constructor
        public ActiveColorUniformityVM()
        {
            // Init writes the backing fields directly, without notifications, before any binding
            // exists; ShowACUNotSupport then sets the visibilities. Visibility.Visible is the
            // enum's zero value, so every Visibility field starts as Visible and the collapse
            // steps are what hide the other panels.
            Init();

            ShowACUNotSupport();
        }

        //Method
        private void Init()
        {
            // The panel begins closed and unsupported, with every status flag off.
            _isACUClosed = true;
            _isACUSupport = false;

            // 狀態選項
            _isACUResetEnabled = false;
            _isACUWaiting = false;
            _isACUProcessing = false;
            _isACUSuccess = false;
            _isACUError = false;

            // Empty rather than null, so a binding to ACUStatusText shows nothing before the first
            // status arrives.
            _acuStatusText = "";
        }

        ///===== Event Handler Methods =====



        /// <summary>
        /// 取得控制項的Command鍵值後，執行對應動作
        /// </summary>
        /// <param name="cmdKey">event key name</param>
        private void ExecuteCommand(string cmdKey)
        {
            // Local handling runs first, so by the time CommandAction sees "CmdCloseStatus" the
            // closed and idle flags are already set; keys that match no case still reach
            // CommandAction.
            switch (cmdKey)
            {
                case "CmdCloseStatus":
                    CloseACUStatus();
                    break;
                case "CmdShowACUErrorMessage":
                    ShowACUErrorMessage();
                    break;
                default:
                    break;
            }

            // Call back main view Command event handle
            CommandAction?.Invoke(cmdKey, this);
        }


        /// <summary>
        /// 顯示 ACU Reset 並決定是否 Reset 按鈕是否能被點選
        /// </summary>
        /// <param name="isEnable"></param>
        public void ShowACUReset(bool isEnable)
        {
            // Shows the reset area and hides the status text and the unsupported notice. The
            // result area is left as it was, so this can be called while a result is on screen.
            IsACUResetEnabled = isEnable;
            ACUResetVisibility = Visibility.Visible;
            ACUStatusTextVisibility = Visibility.Collapsed;
            ACUNotSupportVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 顯示 ACU 不支援訊息
        /// </summary>
        public void ShowACUNotSupport()
        {
            // Clears the support flag and shows only the unsupported notice, collapsing reset,
            // status text and result.
            IsACUSupport = false;
            ACUResetVisibility = Visibility.Collapsed;
            ACUStatusTextVisibility = Visibility.Collapsed;
            ACUNotSupportVisibility = Visibility.Visible;
            ACUResultVisibility = Visibility.Collapsed;
        }


        /// <summary>
        /// 顯示 ACU 結果
        /// </summary>
        /// <param name="isSuccess">校正成功文字：成功、失敗</param>
        /// <param name="statusCode">狀態碼</param>
        public void ShowACUResult(bool isSuccess, string statusCode)
        {
            // Ends the waiting and processing states and sets exactly one of IsACUSuccess and
            // IsACUError, so the view can bind to either one.
            IsACUWaiting = false;
            IsACUProcessing = false;
            IsACUSuccess = isSuccess;
            IsACUError = !isSuccess;
            ACUStatusCode = statusCode;
            // Example: statusCode "12" parses to (ACUStatusEnums)12, and "x" parses to Unknown;
            // the enum is stored before the text lookups below that read it.
            ACUStatusErrorCode = TryParseACUStatus(statusCode);
            // Enables the reset button. The visibility lines after it set the reset, status-text
            // and notice areas to the values ShowACUReset already gave them, and add the result
            // area.
            ShowACUReset(true);
            ACUResetVisibility = Visibility.Visible;
            ACUStatusTextVisibility = Visibility.Collapsed;
            ACUNotSupportVisibility = Visibility.Collapsed;
            ACUResultVisibility = Visibility.Visible;

            // ACUStatusActionText is assigned only on failure. After a success it keeps the text
            // of the last failure, and ShowACUErrorMessage would show that text.
            if (isSuccess)
            {
                ACUStatusText = (string)App.Current.FindResource("str_AFSuccess");
            }
            else
            {
                ACUStatusText = GetStatusErrorText(statusCode);
                // Reads ACUStatusErrorCode set above, so the action text and the error text come
                // from the same parsed code.
                ACUStatusActionText = GetACUStatusActionText(ACUStatusErrorCode);
            }
        }


        /// <summary>
        /// Hides the result and resets both times to DateTime.MinValue, which through their setters
        /// also reformats the time texts; the reset enabled state and the status text are left as
        /// they are.
        /// </summary>
        public void ClearACUResult()
        {
            ACUResultVisibility = Visibility.Collapsed;
            ACUFinishTime = DateTime.MinValue;
            ACUStartTime = DateTime.MinValue;
            IsACUSuccess = false;
            IsACUError = false;
        }

        /// <summary>
        /// ACU 在等待中
        /// </summary>
        public void ShowACUWaiting()
        {
            // Waiting and processing are kept mutually exclusive with the result flags; the panel
            // is reopened and only the status text area is shown, with the resource "str_Waitting"
            // as its message.
            IsACUWaiting = true;
            IsACUProcessing = false;
            IsACUSuccess = false;
            IsACUError = false;
            IsACUClosed = false;
            ACUResetVisibility = Visibility.Collapsed;
            ACUStatusTextVisibility = Visibility.Visible;
            ACUNotSupportVisibility = Visibility.Collapsed;
            ACUResultVisibility = Visibility.Collapsed;
            ACUStatusText = (string)App.Current.FindResource("str_Waitting");
        }

        /// <summary>
        /// ACU 在校正中
        /// </summary>
        public void ShowACUCalibrating()
        {
            // Same layout as the waiting state but with IsACUProcessing set, and the calibrating
            // text from "str_AFCalibratingGridView".
            IsACUWaiting = false;
            IsACUProcessing = true;
            IsACUSuccess = false;
            IsACUError = false;
            IsACUClosed = false;
            ACUResetVisibility = Visibility.Collapsed;
            ACUStatusTextVisibility = Visibility.Visible;
            ACUNotSupportVisibility = Visibility.Collapsed;
            ACUResultVisibility = Visibility.Collapsed;
            ACUStatusText = (string)App.Current.FindResource("str_AFCalibratingGridView");
        }

        /// <summary>
        /// 顯示 ACU 結果 (依狀態碼)
        /// </summary>
        /// <param name="statusCode"></param>
        public void ShowACUStatus(string statusCode)
        {
            // Reopens the panel for any code, including the empty one that changes nothing else.
            IsACUClosed = false;

            // The match is an exact string comparison. "" means the run is still going and leaves
            // the display unchanged, only "1" counts as success, and anything else, for example
            // "01" or "0", takes the failure path even if it parses to the same number.
            switch (statusCode)
            {
                case "":
                    // ACU 正在進行....
                    break;
                case "1":
                    // 校正成功
                    ShowACUResult(true, statusCode);
                    break;
                default:
                    // 校正失敗
                    ShowACUResult(false, statusCode);
                    break;
            }
        }


        /// <summary>
        /// 關閉 ACU 狀態顯示
        /// </summary>
        public void CloseACUStatus()
        {
            // Only the closed flag and the two running flags change. Visibilities, the success and
            // error flags and the texts stay as they are, so the last result can still be read
            // from the properties.
            IsACUClosed = true;
            IsACUProcessing = false;
            IsACUWaiting = false;
        }


        /// <summary>
        /// 顯示 ACU 錯誤訊息彈出視窗
        /// </summary>
        public void ShowACUErrorMessage()
        {
            // FindResource throws when the key is missing, and the cast throws if the resource is
            // not a string.
            string messageTitle = (string)App.Current.FindResource("str_ActiveColorUniformity");
            string messageText = ACUStatusActionText;
            // Shows ACUStatusActionText, which ShowACUResult fills only for failed runs.
            MessageDialog.Show(messageTitle, messageText, false, null);
        }
                

        #region ACU Methods
        /// <summary>
        /// Parse ACU returned value to ACUStatusEnums.
        /// </summary>
        /// <param name="status">ACU returned value.</param>
        /// <returns>Return ACUStatusEnums.</returns>
        public static ACUStatusEnums TryParseACUStatus(string status)
        {
            // The -1 start value is overwritten by TryParse in both branches; a string that does
            // not parse falls through to Unknown below.
            int result = -1;
            if (int.TryParse(status, out result))
            {
                // Accepts -1 through 21 inclusive. Example: "21" is cast to (ACUStatusEnums)21,
                // "22" and "-2" return Unknown. The cast itself does not check that the number
                // names a defined member.
                if (result > 21
                    || result < -1)
                {
                    return ACUStatusEnums.Unknown;
                }
                else
                {
                    var returnedValue = (ACUStatusEnums)result;
                    return returnedValue;
                }
            }

            return ACUStatusEnums.Unknown;
        }

        /// <summary>
        /// 取得ACU錯誤原因
        /// </summary>
        /// <param name="statusCode">錯誤代碼</param>
        /// <returns>錯誤原因</returns>
        public static string GetStatusErrorText(string statusCode)
        {
            //Error code文字
            string strErrorCode = (string)System.Windows.Application.Current.FindResource("str_ErrorCode");
            //Error code數字
            strErrorCode = string.Format("({0} {1})", strErrorCode, statusCode.PadLeft(2, '0'));

            //錯誤代碼
            ACUStatusEnums result1 = TryParseACUStatus(statusCode);
            // The code is padded to two characters before formatting. Example: "3" gives "(<label>
            // 03)", while "-1" and "123" are already two or more characters and stay as they are.
            // The final string is the reason text, a space, then that bracket.
            string ACUErrorText = GetACUStatusErrorText(result1);
            string ACUMessageString = ACUErrorText + " " + strErrorCode;
            return ACUMessageString;
        }

        /// <summary>
        /// Parses ACU returned value to text readable.
        /// </summary>
        /// <param name="statusCode">ACU status code.</param>
        /// <returns>Text readable ACU status.</returns>
        public static string GetACUStatusErrorText(ACUStatusEnums statusCode)
        {
            // Starting from "" means the cases that only break return an empty string.
            string result = "";

            switch (statusCode)
            {
                // No error text for these three: a non-camera device, a run still in progress and
                // a success are not errors, so callers get "".
                case ACUStatusEnums.NonCameraDevice:
                case ACUStatusEnums.Processing:
                case ACUStatusEnums.Success:
                    break;
                // Most keys map one to one, but several codes share a resource: reset and
                // test-pattern errors use one text, the four camera setup errors another, and so
                // on down the switch.
                case ACUStatusEnums.Target_Position_Error:
                    //結果：ACU 單位偵測在目標圖案的範圍外，重新放置 ACU 單位到相機範圍内且不要有其它光線於目標圖案上，然後重試。
                    result = (string)System.Windows.Application.Current.FindResource("str_PleaseResetACUThenTryAgain");
                    break;
                case ACUStatusEnums.HID_Connection_Error:
                    //結果：ACU 無法連線到影像投影機。
                    result = (string)System.Windows.Application.Current.FindResource("str_PleaseMakeSureCameraIsConnectedToProjector");
                    break;
                case ACUStatusEnums.Reset_Error:
                case ACUStatusEnums.ShowTest_Pattern_Error:
                    //結果：通訊發生錯誤，請重試。
                    result = (string)System.Windows.Application.Current.FindResource("str_ThisErrorOccursBecauseSystemDbusError");
                    break;
                case ACUStatusEnums.Set_Camera_Error:
                case ACUStatusEnums.Get_Camera_Error:
                case ACUStatusEnums.Camera_ROI_Error:
                case ACUStatusEnums.Camera_Rough_Auto_Tune_Error:
                    //結果：將 ACU 單位連線至影像投影機，然後重新開啓程式並重試。
                    result = (string)System.Windows.Application.Current.FindResource("str_PleaseMakeSureCameraIsConnectedToProjectorThenTryAgain");
                    break;
                case ACUStatusEnums.Camera_Find_Points_Error:
                case ACUStatusEnums.Camera_Auto_Tune_Error:
                    //結果：ACU 無法辨別在目標圖案上的目標點，請將 ACU 單位放近一點並重試。
                    result = (string)System.Windows.Application.Current.FindResource("str_ImageRecognitionError");
                    break;
                case ACUStatusEnums.Camera_Take_Picture_E:
                case ACUStatusEnums.Camera_Get_RGB_Error:
                    //結果：通訊發生錯誤，請重新開啓程式。
                    result = (string)System.Windows.Application.Current.FindResource("str_PleaseEnsureCameraConnected");
                    break;
                case ACUStatusEnums.Calculate_Uniformity_Error:
                    //結果：投影機輸出超出校正範圍，請靠近螢幕或降低環境光源並重試。
                    result = (string)System.Windows.Application.Current.FindResource("str_OutOfCalibrationRange");
                    break;
                case ACUStatusEnums.Camera_Busy_Error:
                    //結果：相機忙碌中請確認是否有其它程式未關閉。
                    result = (string)System.Windows.Application.Current.FindResource("str_CameraIsBusyPleaseConfirmWhetherThereAreOtherPrograms");
                    break;
                case ACUStatusEnums.Camera_General_Error:
                    //結果：相機未成功啓動3D模式，請聯絡廠商。
                    result = (string)System.Windows.Application.Current.FindResource("str_CameraNotSupport3DMode");
                    break;
                case ACUStatusEnums.Operation_DoesNot_Support_This_Gamma:
                    //結果：ACU 無法支援目前得Gamma 模式。
                    result = (string)System.Windows.Application.Current.FindResource("str_PleaseEnsureTheProjectorGammaSetting");
                    break;
                case ACUStatusEnums.The_Image_Is_Overexposed:
                    //結果：影像過度曝光，請降低投影機亮度再試一次。
                    result = (string)System.Windows.Application.Current.FindResource("str_PleaseTryToLowerProjectorPower");
                    break;
                case ACUStatusEnums.The_Image_Is_Underexposed:
                    //結果：影像曝光不足，請提高投影機亮度再試一次。
                    result = (string)System.Windows.Application.Current.FindResource("str_PleaseTryToIncreaseProjectorPower");
                    break;
                // Timeout, Unknown and any value without its own case, including numbers cast by
                // TryParseACUStatus that are not listed, all fall back to the generic
                // unknown-error text.
                case ACUStatusEnums.Timeout:
                case ACUStatusEnums.Unknown:
                default:
                    //結果：發生未知錯誤。
                    result = (string)System.Windows.Application.Current.FindResource("str_ACUUnknownError");
                    break;
            }

            return result;
        }

        /// <summary>
        /// 取得對應ACU錯誤原因的應對方式
        /// </summary>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        public static string GetACUStatusActionText(ACUStatusEnums statusCode)
        {
            // Only the find-points, auto-tune and uniformity-calculation errors have a separate,
            // more detailed action text; every other code reuses its error text.
            string result = "";
            if (statusCode == ACUStatusEnums.Camera_Find_Points_Error)
            {
                result = (string)System.Windows.Application.Current.FindResource("str_ACUImageRecognitionError10");
            }
            else if (statusCode == ACUStatusEnums.Camera_Auto_Tune_Error)
            {
                result = (string)System.Windows.Application.Current.FindResource("str_ACUImageRecognitionError11");
            }
            else if (statusCode == ACUStatusEnums.Calculate_Uniformity_Error)
            {
                result = (string)System.Windows.Application.Current.FindResource("str_ACUOutOfCalibrationRange14");
            }
            else
            {
                // Falls back to GetACUStatusErrorText, so for NonCameraDevice, Processing and
                // Success the action text is also "".
                result = GetACUStatusErrorText(statusCode);
            }
            return result;
        }

        #endregion
    }
}
