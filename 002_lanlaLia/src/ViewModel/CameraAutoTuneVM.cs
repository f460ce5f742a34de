/*
 * Holds the display state that a WPF view binds to for a camera auto-tune panel. The state is made
 * of phase flags, four Visibility values that pick which panel is shown, start and finish times
 * with formatted text, and a status code with its text. The ShowCANotSupport, ShowCASupport,
 * ShowCAWaiting, ShowCACalibrating and ShowCAResult methods move the panel between states by
 * setting flags and visibilities together. ClearCAResult goes back to the supported or
 * not-supported state, depending on which one was last chosen. The close command first runs
 * CloseCAStatus, then passes its key and this instance to the CommandAction delegate set from
 * outside.
 */
using lanlaLia.Common;
using lanlaLia.UIClass;
using System;
using System.Windows;

namespace lanlaLia.ViewModel
{
    public class CameraAutoTuneVM : ViewModelBase
    {
        #region variables
        /// <summary>
        /// ShowCAWaiting, ShowCACalibrating and ShowCAResult each leave exactly one of waiting,
        /// processing, success and error true. IsCAClosed is set apart from these by CloseCAStatus,
        /// and Init starts it as true.
        /// </summary>
        private bool _isCASupport;
        private bool _isCAWaiting;
        private bool _isCAProcessing;
        private bool _isCASuccess;
        private bool _isCAError;
        private bool _isCAClosed;
        private bool _isCASupportEnable;

        /// <summary>
        /// ShowCASupport, ShowCAWaiting, ShowCACalibrating and ShowCAResult each leave exactly one
        /// of these four set to Visible. The fields are never given a value in Init, so until a
        /// setter runs they hold the enum default Visible.
        /// </summary>
        private Visibility _caNotSupportVisibility;
        private Visibility _caSupportVisibility;
        private Visibility _caResultVisibility;
        private Visibility _caStatusTextVisibility;

        /// <summary>
        /// Both times are DateTime.MinValue until set, and ClearCAResult writes that same value
        /// back.
        /// </summary>
        private DateTime _caStartTime;
        private DateTime _caFinishTime;
        /// <summary>
        /// The raw code string passed to ShowCAResult is kept as text, so GetStatusErrotText can
        /// pad it for display without parsing it first.
        /// </summary>
        private string _caStatusCode;
        private string _caStatusText;
        /// <summary>
        /// These texts change only from the CAStartTime and CAFinishTime setters, and Init starts
        /// them as empty strings rather than null.
        /// </summary>
        private string _caFinishTimeText;
        private string _caStartTimeText;
        #endregion

        #region constructors
        public CameraAutoTuneVM()
        {
            // Init writes backing fields directly, so its starting values raise no change
            // notifications. ShowCANotSupport then goes through the property setters.
            Init();
            ShowCANotSupport();
        }
        #endregion

        #region public properties
        /// <summary>
        /// 是否支援AF功能
        /// </summary>
        public bool IsCASupport
        {
            get { return _isCASupport; }
            set
            {
                // Every setter in this class follows this pattern: the field is written and
                // PropertyChanged raised only on a real change, so assigning the same value again
                // causes no UI refresh.
                if (_isCASupport != value)
                {
                    _isCASupport = value;
                    RaisePropertyChanged("IsCASupport");
                }
            }
        }

        /// <summary>
        /// AF等待中
        /// </summary>
        public bool IsCAWaiting
        {
            get { return _isCAWaiting; }
            set
            {
                if (_isCAWaiting != value)
                {
                    _isCAWaiting = value;
                    RaisePropertyChanged("IsCAWaiting");
                }
            }
        }

        /// <summary>
        /// AF診断中
        /// </summary>
        public bool IsCAProcessing
        {
            get { return _isCAProcessing; }
            set
            {
                if (_isCAProcessing != value)
                {
                    _isCAProcessing = value;
                    RaisePropertyChanged("IsCAProcessing");
                }
            }
        }

        /// <summary>
        /// AF成功
        /// </summary>
        public bool IsCASuccess
        {
            get { return _isCASuccess; }
            set
            {
                if (_isCASuccess != value)
                {
                    _isCASuccess = value;
                    RaisePropertyChanged("IsCASuccess");
                }
            }
        }

        /// <summary>
        /// AF錯誤
        /// </summary>
        public bool IsCAError
        {
            get { return _isCAError; }
            set
            {
                if (_isCAError != value)
                {
                    _isCAError = value;
                    RaisePropertyChanged("IsCAError");
                }
            }
        }

        /// <summary>
        /// AF已關閉
        /// </summary>
        public bool IsCAClosed
        {
            get { return _isCAClosed; }
            set
            {
                if (_isCAClosed != value)
                {
                    _isCAClosed = value;
                    RaisePropertyChanged("IsCAClosed");
                }
            }
        }

        /// <summary>
        /// AF啟用 (AF enable || disable)
        /// AF 自動視訊調整啟用或停用
        /// </summary>
        public bool IsCASupportEnable
        {
            get { return _isCASupportEnable; }
            set
            {
                if (_isCASupportEnable != value)
                {
                    // This value is kept while results are shown, so ClearCAResult can call
                    // ShowCASupport again with the same enable state.
                    _isCASupportEnable = value;
                    RaisePropertyChanged("IsCASupportEnable");
                }
            }
        }

        #region visibility
        /// <summary>
        /// CA功能不支援視窗顯示
        /// </summary>
        public Visibility CANotSupportVisibility
        {
            get { return _caNotSupportVisibility; }
            set
            {
                if (_caNotSupportVisibility != value)
                {
                    _caNotSupportVisibility = value;
                    RaisePropertyChanged("CANotSupportVisibility");
                }
            }
        }

        /// <summary>
        /// CA功能支援視窗顯示
        /// </summary>
        public Visibility CASupportVisibility
        {
            get { return _caSupportVisibility; }
            set
            {
                if (_caSupportVisibility != value)
                {
                    _caSupportVisibility = value;
                    RaisePropertyChanged("CASupportVisibility");
                }
            }
        }

        /// <summary>
        /// CA 診斷結果
        /// </summary>
        public Visibility CAResultVisibility
        {
            get { return _caResultVisibility; }
            set
            {
                if (_caResultVisibility != value)
                {
                    _caResultVisibility = value;
                    RaisePropertyChanged("CAResultVisibility");
                }
            }
        }

        public Visibility CAStatusTextVisibility
        {
            get { return _caStatusTextVisibility; }
            set
            {
                if (_caStatusTextVisibility != value)
                {
                    _caStatusTextVisibility = value;
                    RaisePropertyChanged("CAStatusTextVisibility");
                }
            }
        }
        #endregion

        /// <summary>
        /// CA啟動時間
        /// </summary>
        public DateTime CAStartTime
        {
            get { return _caStartTime; }
            set
            {
                if (_caStartTime != value)
                {
                    _caStartTime = value;
                    RaisePropertyChanged("CAStartTime");
                    // A changed start time is reformatted straight into CAStartTimeText, so
                    // bindings to the text refresh without a separate call. CAFinishTime uses the
                    // same format flags.
                    CAStartTimeText = CulturesHelper.GetLocalDateTimeFormat(_caStartTime, true, true, false, false);
                }
            }
        }

        /// <summary>
        /// AF完成時間
        /// </summary>
        public DateTime CAFinishTime
        {
            get { return _caFinishTime; }
            set
            {
                if (_caFinishTime != value)
                {
                    _caFinishTime = value;
                    RaisePropertyChanged("CAFinishTime");
                    // This mirrors CAStartTime: a changed finish time is reformatted into
                    // CAFinishTimeText.
                    CAFinishTimeText = CulturesHelper.GetLocalDateTimeFormat(_caFinishTime, true, true, false, false);
                }
            }
        }

        /// <summary>
        /// AF狀態代碼
        /// </summary>
        public string CAStatusCode
        {
            get { return _caStatusCode; }
            set
            {
                // String != compares contents, so assigning an equal code string built elsewhere
                // raises no notification.
                if (_caStatusCode != value)
                {
                    _caStatusCode = value;
                    RaisePropertyChanged("CAStatusCode");
                }
            }
        }

        /// <summary>
        /// AF狀態描述
        /// </summary>
        public string CAStatusText
        {
            get { return _caStatusText; }
            set
            {
                if (_caStatusText != value)
                {
                    _caStatusText = value;
                    RaisePropertyChanged("CAStatusText");
                }
            }
        }

        /// <summary>
        /// CA啟動時間文字
        /// </summary>
        public string CAStartTimeText
        {
            get { return _caStartTimeText; }
            set
            {
                if (_caStartTimeText != value)
                {
                    _caStartTimeText = value;
                    RaisePropertyChanged("CAStartTimeText");
                }
            }
        }

        /// <summary>
        /// CA完成時間文字
        /// </summary>
        public string CAFinishTimeText
        {
            get { return _caFinishTimeText; }
            set
            {
                if (_caFinishTimeText != value)
                {
                    _caFinishTimeText = value;
                    RaisePropertyChanged("CAFinishTimeText");
                }
            }
        }
        #endregion

        #region command actions

        /// <summary>
        /// 關閉
        /// </summary>
        private CommandBase _cmdCloseStatus;
        public CommandBase CmdCloseStatus
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance. Running it sends the key "CmdCloseStatus" through ExecuteCommand.
                return _cmdCloseStatus ?? (_cmdCloseStatus = new CommandBase((x) => ExecuteCommand(nameof(CmdCloseStatus)), null));
            }
        }

        /// <summary>
        /// 指令集合的action
        /// 對接VM指令執行的行為集合，將內部的指令與外部綁定
        /// </summary>
        public Func<string, CameraAutoTuneVM, bool> CommandAction { get; set; }

        /// <summary>
        /// 指令執行(內部主要執行區)
        /// </summary>
        /// <param name="cmdKey">Command參數</param>
        private void ExecuteCommand(string cmdKey)
        {
            // Local handling runs before the outside delegate. So CommandAction already sees
            // IsCAClosed true and waiting and processing cleared when the close command reaches
            // it.
            switch (cmdKey)
            {
                case nameof(CmdCloseStatus):
                    {
                        CloseCAStatus();
                    }
                    break;
            }

            // CommandAction is optional; when it is unset, only the local handling above runs for
            // a command.
            if (CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }
        }

        #endregion

        #region public method
        /// <summary>
        /// 無法支援顯示
        /// </summary>
        public void ShowCANotSupport()
        {
            // IsCASupport is cleared so a later ClearCAResult comes back to this not-supported
            // view. The phase flags are not touched here.
            IsCASupport = false;
            CASupportVisibility = Visibility.Collapsed;
            CANotSupportVisibility = Visibility.Visible;
            CAResultVisibility = Visibility.Collapsed;
            CASupportVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 顯示有支援的AF
        /// </summary>
        /// <param name="isEnable"></param>
        public void ShowCASupport(bool isEnable)
        {
            // With IsCASupport true, ClearCAResult returns here, passing the saved
            // IsCASupportEnable back in.
            IsCASupport = true;
            IsCASupportEnable = isEnable;
            CASupportVisibility = Visibility.Visible;
            CANotSupportVisibility = Visibility.Collapsed;
            CAStatusTextVisibility = Visibility.Collapsed;
            CAResultVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 等待CA完成
        /// </summary>
        public void ShowCAWaiting()
        {
            // This enters the waiting phase: only IsCAWaiting is true and only the status text
            // panel is visible. IsCAClosed is also reset to false.
            IsCAWaiting = true;
            IsCAProcessing = false;
            IsCASuccess = false;
            IsCAError = false;
            IsCAClosed = false;
            CASupportVisibility = Visibility.Collapsed;
            CAStatusTextVisibility = Visibility.Visible;
            CANotSupportVisibility = Visibility.Collapsed;
            CAResultVisibility = Visibility.Collapsed;
            // FindResource throws if the key is missing from the application resources. The direct
            // cast throws if the resource is not a string.
            CAStatusText = (string)App.Current.FindResource("str_Waitting");
        }

        /// <summary>
        /// AF自動調整中...
        /// </summary>
        public void ShowCACalibrating()
        {
            // This is the same layout as waiting, but with IsCAProcessing as the only true phase
            // flag.
            IsCAWaiting = false;
            IsCAProcessing = true;
            IsCASuccess = false;
            IsCAError = false;
            IsCAClosed = false;
            CASupportVisibility = Visibility.Collapsed;
            CAStatusTextVisibility = Visibility.Visible;
            CANotSupportVisibility = Visibility.Collapsed;
            CAResultVisibility = Visibility.Collapsed;
            CAStatusText = (string)App.Current.FindResource("str_AFCalibratingGridView");
        }

        /// <summary>
        /// 顯示CA的診斷結果
        /// </summary>
        /// <param name="isSuccess">診斷是否成功</param>
        /// <param name="statusCode">診斷結果:CA狀態代碼</param>
        public void ShowCAResult(bool isSuccess, string statusCode)
        {
            // IsCASuccess and IsCAError are always opposite here. IsCAClosed is left as it was,
            // and only the result panel becomes visible.
            IsCAWaiting = false;
            IsCAProcessing = false;
            IsCASuccess = isSuccess;
            IsCAError = !isSuccess;
            // 畫面給予資訊
            CAStatusCode = statusCode;
            CASupportVisibility = Visibility.Collapsed;
            CAStatusTextVisibility = Visibility.Collapsed;
            CANotSupportVisibility = Visibility.Collapsed;
            CAResultVisibility = Visibility.Visible;
            // 診斷成功與失敗顯示
            if (isSuccess)
            {
                CAStatusText = (string)App.Current.FindResource("str_AFSuccess");
            }
            else
            {
                // Failure text comes from GetStatusErrotText. For example, code "7" gives the
                // str_Error text followed by "(<str_ErrorCode text> 07)".
                CAStatusText = GetStatusErrotText(statusCode);
            }
        }

        /// <summary>
        /// 清除顯示的CA狀態與結果。
        /// </summary>
        public void ClearCAResult()
        {
            // 顯示清除
            CAResultVisibility = Visibility.Collapsed;
            // 狀態文字清除
            CAFinishTime = DateTime.MinValue;
            // If a time was never set, it already equals DateTime.MinValue, so its setter does
            // nothing and its text stays as it was. Otherwise the text becomes the formatted
            // DateTime.MinValue.
            CAStartTime = DateTime.MinValue;
            // 回復成顯示可執行模式
            IsCASuccess = false;
            IsCAError = false;
            // This returns to the entry view last chosen: either the supported view with its saved
            // enable state, or the not-supported view.
            if (IsCASupport)
            {
                ShowCASupport(IsCASupportEnable);
            }
            else
            {
                ShowCANotSupport();
            }
        }

        public void CloseCAStatus()
        {
            // Marks the status as closed and ends the waiting and processing phases. Success,
            // error, the status code and all visibilities are left as they are.
            IsCAClosed = true;
            IsCAProcessing = false;
            IsCAWaiting = false;
        }
        #endregion

        #region private method

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // The starting state is closed, with no phase active and support off.
            // IsCASupportEnable keeps its default false.
            _isCAClosed = true;
            _isCAProcessing = false;
            _isCAWaiting = false;
            _isCASuccess = false;
            _isCAError = false;
            _isCASupport = false;
            _caFinishTimeText = _caStartTimeText = "";
        }

        #region static
        /// <summary>
        /// 嘗試把狀態代碼轉成CA的列舉型別
        /// </summary>
        /// <param name="status">CA狀態碼</param>
        /// <returns></returns>
        public static DeviceVM.CAStatusEnums TryParseCAStatus(string status)
        {
            // Only codes 0 through 12 map to an enum value. For example, "5" gives
            // (CAStatusEnums)5, while "13", "-1", non-numeric text and null give Unknown.
            int num = -1;
            if (int.TryParse(status, out num))
            {
                if(num > 12 || num < 0)
                {
                    return DeviceVM.CAStatusEnums.Unknown;
                }
                DeviceVM.CAStatusEnums stat = (DeviceVM.CAStatusEnums)num;
                return stat;
            }
            return DeviceVM.CAStatusEnums.Unknown;
        }

        /// <summary>
        /// 取得Status的的描述
        /// </summary>
        /// <param name="statusCode"></param>
        /// <returns></returns>
        public static string GetStatusErrotText(string statusCode)
        {
            // statusCode must not be null, since PadLeft is called on it below.
            var errorCode = (string)App.Current.FindResource("str_ErrorCode");
            // PadLeft(2, '0') widens one-digit codes only: "3" becomes "03", while "12" and "123"
            // stay as they are. The result is wrapped as "(<str_ErrorCode text> 03)".
            errorCode = string.Format("({0} {1})", errorCode, statusCode.PadLeft(2, '0'));
            var status = TryParseCAStatus(statusCode);
            var given = (string)App.Current.FindResource("str_Error");
            // The returned text is the str_Error resource, a space, then the bracketed code.
            var errorText = given + " " + errorCode;
            return errorText;
        }
        #endregion
        #endregion
    }
}
