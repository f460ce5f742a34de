/*
 * Holds the view state for an active-focus panel and exposes it to data binding through
 * change-notifying properties. Four Visibility properties select which of the not-supported,
 * take-picture, status-text and result views is shown, and the Show methods set them together to
 * move the panel between these modes. ShowAFStatus maps a DeviceVM.ActiveFocusStatusEnums value to
 * one of those transitions. Setting any of the three DateTime properties also rebuilds its
 * formatted text companions. The static helpers turn a status code and an optional error code into
 * a message built from application string resources.
 */
using lanlaLia.Common;
using System;
using System.Windows;
using System.Windows.Media;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Starts in not-supported mode. A caller must set IsActiveFocusSupport to true before
    /// ShowAFTakePicture or ShowAFResult do anything beyond falling back to ShowAFNotSupport.
    /// </summary>
    public class ActiveFocusVM : ViewModelBase
    {
        public ActiveFocusVM()
        {
            Init();
        }

        #region Public Property

        /// <summary>
        /// Like every property in this class, the setter stores the value and raises
        /// PropertyChanged only when it differs from the stored one, so assigning the same value
        /// again sends no notification. ShowAFResult clears this flag, and the Processing branch of
        /// ShowAFStatus sets it.
        /// </summary>
        public bool IsActiveFocusProccessing
        {
            get
            {
                return _isActiveFocusProccessing;
            }
            set
            {
                if (_isActiveFocusProccessing != value)
                {
                    _isActiveFocusProccessing = value;
                    RaisePropertyChanged(nameof(IsActiveFocusProccessing));
                }
            }
        }

        public bool IsActiveFocusWaiting
        {
            get
            {
                return _isActiveFocusWating;
            }
            set
            {
                if (_isActiveFocusWating != value)
                {
                    _isActiveFocusWating = value;
                    RaisePropertyChanged(nameof(IsActiveFocusWaiting));
                }
            }
        }

        /// <summary>
        /// Written only by ShowAFTakePicture, and every call to that method from inside this class
        /// passes true.
        /// </summary>
        public bool IsTakePictureEnable
        {
            get
            {
                return _isTakePictureEnable;
            }
            set
            {
                if (_isTakePictureEnable != value)
                {
                    _isTakePictureEnable = value;
                    RaisePropertyChanged(nameof(IsTakePictureEnable));
                }
            }
        }

        /// <summary>
        /// Read by ShowAFTakePicture and ShowAFResult. The only write in this class is
        /// ShowAFNotSupport setting it to false, so true must come from outside.
        /// </summary>
        public bool IsActiveFocusSupport
        {
            get
            {
                return _isActiveFocusSupport;
            }
            set
            {
                if (_isActiveFocusSupport != value)
                {
                    _isActiveFocusSupport = value;
                    RaisePropertyChanged(nameof(IsActiveFocusSupport));
                }
            }
        }

        /// <summary>
        /// Made visible by ShowAFTakePicture. It is collapsed by ShowAFNotSupport,
        /// ShowAFStatusWaitting and the Processing branch of ShowAFStatus.
        /// </summary>
        public Visibility TakePictureViewVisiblility
        {
            get
            {
                return _takePictureViewVisibility;
            }
            set
            {
                if (_takePictureViewVisibility != value)
                {
                    _takePictureViewVisibility = value;
                    RaisePropertyChanged(nameof(TakePictureViewVisiblility));
                }
            }
        }

        /// <summary>
        /// Visible while waiting or while processing. ShowAFTakePicture and ShowAFNotSupport
        /// collapse it.
        /// </summary>
        public Visibility AFStatusTextVisibility
        {
            get
            {
                return _afStatusTextVisibility;
            }
            set
            {
                if (_afStatusTextVisibility != value)
                {
                    _afStatusTextVisibility = value;
                    RaisePropertyChanged(nameof(AFStatusTextVisibility));
                }
            }
        }

        /// <summary>
        /// Filled from the string resources "str_Waitting" or "str_AFCalibratingGridView",
        /// depending on which state is being shown.
        /// </summary>
        public string AFStatusText
        {
            get
            {
                return _afStatusText;
            }
            set
            {
                if (_afStatusText != value)
                {
                    _afStatusText = value;
                    RaisePropertyChanged(nameof(AFStatusText));
                }
            }
        }

        public Visibility AFNotSupportVisibility
        {
            get
            {
                return _afNotSupportVisibility;
            }
            set
            {
                if (_afNotSupportVisibility != value)
                {
                    _afNotSupportVisibility = value;
                    RaisePropertyChanged(nameof(AFNotSupportVisibility));
                }
            }
        }

        /// <summary>
        /// Made visible only by ShowAFResult. ShowAFTakePicture does not touch it, so a result can
        /// stay on screen alongside the take-picture view.
        /// </summary>
        public Visibility AFResultVisibility
        {
            get
            {
                return _afResultVisibility;
            }
            set
            {
                if (_afResultVisibility != value)
                {
                    _afResultVisibility = value;
                    RaisePropertyChanged(nameof(AFResultVisibility));
                }
            }
        }

        /// <summary>
        /// ShowAFResult always sets this flag and IsActiveFocusError to opposite values.
        /// ClearAFResult and the Processing branch of ShowAFStatus set both to false.
        /// </summary>
        public bool IsActiveFocusSuccess
        {
            get
            {
                return _isActiveFocusSuccess;
            }
            set
            {
                if (_isActiveFocusSuccess != value)
                {
                    _isActiveFocusSuccess = value;
                    RaisePropertyChanged(nameof(IsActiveFocusSuccess));
                }
            }
        }

        public bool IsActiveFocusError
        {
            get
            {
                return _isActiveFocusError;
            }
            set
            {
                if (_isActiveFocusError != value)
                {
                    _isActiveFocusError = value;
                    RaisePropertyChanged(nameof(IsActiveFocusError));
                }
            }
        }

        /// <summary>
        /// None of the three image properties is assigned inside this class. They are only stored
        /// and announced to bindings.
        /// </summary>
        public ImageSource CurrentViewImageSource
        {
            get
            {
                return _currentViewImageSource;
            }
            set
            {
                if (_currentViewImageSource != value)
                {
                    _currentViewImageSource = value;
                    RaisePropertyChanged(nameof(CurrentViewImageSource));
                }
            }
        }

        public ImageSource AFResultBeforeImageSource
        {
            get
            {
                return _afResultBeforeImageSource;
            }
            set
            {
                if (_afResultBeforeImageSource != value)
                {
                    _afResultBeforeImageSource = value;
                    RaisePropertyChanged(nameof(AFResultBeforeImageSource));
                }
            }
        }
        public ImageSource AFResultAfterImageSource
        {
            get
            {
                return _afResultAfterImageSource;
            }
            set
            {
                if (_afResultAfterImageSource != value)
                {
                    _afResultAfterImageSource = value;
                    RaisePropertyChanged(nameof(AFResultAfterImageSource));
                }
            }
        }

        /// <summary>
        /// After announcing the new time, the setter rebuilds TakePictureTimeText with the flags
        /// true, true, false, false. AFStartTime uses the same flags.
        /// </summary>
        public DateTime TakePictureTime
        {
            get
            {
                return _takePictureTime;
            }
            set
            {
                if (_takePictureTime != value)
                {
                    _takePictureTime = value;
                    RaisePropertyChanged(nameof(this.TakePictureTime));
                    TakePictureTimeText = UIClass.CulturesHelper.GetLocalDateTimeFormat(_takePictureTime, true, true, false, false);
                }
            }
        }

        /// <summary>
        /// The private setter means this text changes only through TakePictureTime, so it cannot
        /// drift from the stored time.
        /// </summary>
        public string TakePictureTimeText
        {
            get
            {
                return _takePictureTimeText;
            }
            private set
            {
                if (_takePictureTimeText != value)
                {
                    _takePictureTimeText = value;
                    RaisePropertyChanged(nameof(this.TakePictureTimeText));
                }
            }
        }

        /// <summary>
        /// One time feeds two texts. AFFinishTimeText is formatted with the first flag false and
        /// AFResultTimeText with it true; the other flags are the same. ShowAFStatus stamps this
        /// time on success and failure, and ClearAFResult resets it.
        /// </summary>
        public DateTime AFFinishTime
        {
            get
            {
                return _afFinishTime;
            }
            set
            {
                if (_afFinishTime != value)
                {
                    _afFinishTime = value;
                    RaisePropertyChanged(nameof(this.AFFinishTime));
                    AFFinishTimeText = UIClass.CulturesHelper.GetLocalDateTimeFormat(_afFinishTime, false, true, false, false);
                    AFResultTimeText = UIClass.CulturesHelper.GetLocalDateTimeFormat(_afFinishTime, true, true, false, false);
                }
            }
        }

        /// <summary>
        /// The setter is public, but the AFFinishTime setter rewrites this text whenever the time
        /// changes, which replaces any value assigned here directly.
        /// </summary>
        public string AFFinishTimeText
        {
            get
            {
                return _afFinishTimeText;
            }
            set
            {
                if (_afFinishTimeText != value)
                {
                    _afFinishTimeText = value;
                    RaisePropertyChanged(nameof(this.AFFinishTimeText));
                }
            }
        }

        public string AFResultTimeText
        {
            get
            {
                return _afResultTimeText;
            }
            set
            {
                if (_afResultTimeText != value)
                {
                    _afResultTimeText = value;
                    RaisePropertyChanged(nameof(this.AFResultTimeText));
                }
            }
        }

        /// <summary>
        /// Inside this class, only ClearAFResult assigns this time, resetting it to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime AFStartTime
        {
            get
            {
                return _afStartTime;
            }
            set
            {
                if (_afStartTime != value)
                {
                    _afStartTime = value;
                    RaisePropertyChanged(nameof(this.AFStartTime));
                    AFStartTimeText = UIClass.CulturesHelper.GetLocalDateTimeFormat(_afStartTime, true, true, false, false);
                }
            }
        }

        public string AFStartTimeText
        {
            get
            {
                return _afStartTimeText;
            }
            set
            {
                if (_afStartTimeText != value)
                {
                    _afStartTimeText = value;
                    RaisePropertyChanged(nameof(this.AFStartTimeText));
                }
            }
        }

        #endregion

        #region Public Fun

        /// <summary>
        /// Shows only the not-supported view and clears IsActiveFocusSupport. Later calls to
        /// ShowAFTakePicture and ShowAFResult then fall back here until support is set to true
        /// again.
        /// </summary>
        public void ShowAFNotSupport()
        {
            AFNotSupportVisibility = Visibility.Visible;
            TakePictureViewVisiblility = Visibility.Collapsed;
            AFStatusTextVisibility = Visibility.Collapsed;
            AFResultVisibility = Visibility.Collapsed;
            IsActiveFocusSupport = false;
        }

        /// <summary>
        /// isEnable only sets IsTakePictureEnable. The view becomes visible either way, and the
        /// result view is left as it was.
        /// </summary>
        public void ShowAFTakePicture(bool isEnable)
        {
            if (IsActiveFocusSupport)
            {
                IsTakePictureEnable = isEnable;
                TakePictureViewVisiblility = Visibility.Visible;
                AFStatusTextVisibility = Visibility.Collapsed;
                AFNotSupportVisibility = Visibility.Collapsed;
            }
            else
            {
                ShowAFNotSupport();
            }

        }
        /// <summary>
        /// Unlike ShowAFTakePicture and ShowAFResult, this method does not check
        /// IsActiveFocusSupport, so it shows the waiting text even in not-supported mode. It leaves
        /// the success, error and processing flags unchanged.
        /// </summary>
        public void ShowAFStatusWaitting()
        {
            AFStatusTextVisibility = Visibility.Visible;
            TakePictureViewVisiblility = Visibility.Collapsed;
            AFNotSupportVisibility = Visibility.Collapsed;
            AFResultVisibility = Visibility.Collapsed;
            // FindResource throws if the key is missing, and the cast requires the resource to be
            // a string.
            AFStatusText = (string)Application.Current.FindResource("str_Waitting");
        }

        /// <summary>
        /// Only the result view is made visible here. The views already on screen stay as they are,
        /// which is why ShowAFStatus calls ShowAFTakePicture first.
        /// </summary>
        public void ShowAFResult(bool isSuccess)
        {
            if (!IsActiveFocusSupport)
            {
                ShowAFNotSupport();
                return;
            }

            IsActiveFocusSuccess = isSuccess;
            IsActiveFocusProccessing = false;
            IsActiveFocusError = !isSuccess;
            AFResultVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the result and resets its times and flags, but does not change the take-picture,
        /// status-text or not-supported views.
        /// </summary>
        public void ClearAFResult()
        {
            AFResultVisibility = Visibility.Collapsed;
            // A new instance already holds DateTime.MinValue (the DateTime default), so on first
            // use these assignments raise nothing and the time texts stay null until a real time
            // is set.
            AFFinishTime = DateTime.MinValue;
            AFStartTime = DateTime.MinValue;
            IsActiveFocusSuccess = false;
            IsActiveFocusError = false;
            IsActiveFocusProccessing = false;
        }

        /// <summary>
        /// Routes a status to a view mode. Success and every status not handled explicitly become a
        /// shown result, Processing shows the calibrating text, and Unknown is ignored.
        /// </summary>
        public void ShowAFStatus(DeviceVM.ActiveFocusStatusEnums status)
        {

            if (status == DeviceVM.ActiveFocusStatusEnums.Success)
            {
                // The order matters. ShowAFTakePicture collapses the status text and ShowAFResult
                // then shows the result. The finish time is stamped afterwards, even if the
                // support check in those calls switched the panel to not-supported mode.
                ShowAFTakePicture(true);
                ShowAFResult(true);
                AFFinishTime = DateTime.Now;

                return;
            }

            // The flags and views are set directly rather than through ShowAFResult, so the
            // calibrating text appears even when IsActiveFocusSupport is false.
            if (status == DeviceVM.ActiveFocusStatusEnums.Processing)
            {
                IsActiveFocusSuccess = false;
                IsActiveFocusProccessing = true;
                IsActiveFocusError = false;
                AFStatusTextVisibility = Visibility.Visible;
                TakePictureViewVisiblility = Visibility.Collapsed;
                AFNotSupportVisibility = Visibility.Collapsed;
                AFResultVisibility = Visibility.Collapsed;
                AFStatusText = (string)Application.Current.FindResource("str_AFCalibratingGridView");
                return;
            }

            // Unknown leaves the whole view unchanged, although GetActiveFocusStatusErrorText does
            // return a message for it.
            if (status == DeviceVM.ActiveFocusStatusEnums.Unknown)
            {
                return;
            }
            // Reached by every remaining status, including each error code and NonCameraDevice.
            // Each is shown as a failed result with a finish time.
            ShowAFTakePicture(true);
            ShowAFResult(false);
            AFFinishTime = DateTime.Now;
        }

        #endregion

        #region Private Fun
        /// <summary>
        /// Every Visibility field starts at Visibility.Visible, the enum's zero value. Calling
        /// ShowAFNotSupport is what collapses the other three views, leaving only the not-supported
        /// one showing.
        /// </summary>
        private void Init()
        {
            ShowAFNotSupport();
        }

        #endregion

        #region private file

        private bool _isActiveFocusSupport;
        private bool _isActiveFocusWating;
        private bool _isActiveFocusProccessing;
        private bool _isActiveFocusSuccess;
        private bool _isActiveFocusError;
        private bool _isTakePictureEnable;
        private string _afStatusText;
        private Visibility _afNotSupportVisibility;
        private Visibility _afResultVisibility;
        private Visibility _takePictureViewVisibility;
        private Visibility _afStatusTextVisibility;
        private ImageSource _currentViewImageSource;
        private ImageSource _afResultBeforeImageSource;
        private ImageSource _afResultAfterImageSource;
        private DateTime _takePictureTime;
        private DateTime _afStartTime;
        private DateTime _afFinishTime;
        private string _takePictureTimeText;
        private string _afStartTimeText;
        private string _afFinishTimeText;
        private string _afResultTimeText;

        #endregion

        /// <summary>
        /// Maps a status to a message resource key. Several codes share one key; for example, all
        /// six connection and capture errors map to "str_AFEnsureCameraConnect". The message is
        /// formatted with strError, so Set_ROI_Error with "3" gives that message followed by the
        /// error-code label and "03" in parentheses.
        /// </summary>
        public static string GetActiveFocusStatusErrorText(DeviceVM.ActiveFocusStatusEnums statusCode, string strError)
        {
            string strResult = "";
            switch (statusCode)
            {
                case DeviceVM.ActiveFocusStatusEnums.NonCameraDevice:
                    strResult = FormatActiveFocusStatusText("str_AFNotSupportFeature", strError);
                    break;
                // Processing and Success are not errors, so they return the empty string without
                // any resource lookup.
                case DeviceVM.ActiveFocusStatusEnums.Processing:
                    break;
                case DeviceVM.ActiveFocusStatusEnums.Success:
                    break;
                case DeviceVM.ActiveFocusStatusEnums.HID_ConnectError:
                case DeviceVM.ActiveFocusStatusEnums.UVC_ConnectError:
                case DeviceVM.ActiveFocusStatusEnums.ReadInitialFileError:
                case DeviceVM.ActiveFocusStatusEnums.GetFocusVauleError:
                case DeviceVM.ActiveFocusStatusEnums.Set_ROI_Error:
                case DeviceVM.ActiveFocusStatusEnums.Image_Capture_Error:
                    strResult = FormatActiveFocusStatusText("str_AFEnsureCameraConnect", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.Select_ROI_Error:
                case DeviceVM.ActiveFocusStatusEnums.GetFocusPatternError:
                    strResult = FormatActiveFocusStatusText("str_AFTakingPictureError", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.GetColorWheelSpeedError:
                    strResult = FormatActiveFocusStatusText("str_CameraNotSupport3DMode", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.GetCeilingRearError:
                case DeviceVM.ActiveFocusStatusEnums.Search_ROI_Error:
                    strResult = FormatActiveFocusStatusText("str_CameraSearchRoiFail", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.TakePictureBeforeError:
                case DeviceVM.ActiveFocusStatusEnums.TakePictureAfterError:
                case DeviceVM.ActiveFocusStatusEnums.Get_W_RGB_Error:
                case DeviceVM.ActiveFocusStatusEnums.Calibration_Failed:
                    strResult = FormatActiveFocusStatusText("str_PleaseMakeSureCameraIsConnectedToProjector", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.OverExposureError:
                    strResult = FormatActiveFocusStatusText("str_PleaseTryToLowerProjectorPower", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.W_RGB_Error:
                    strResult = FormatActiveFocusStatusText("str_PleaseTryToIncreaseProjectorPower", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.Camera_Is_Busy:
                    strResult = FormatActiveFocusStatusText("str_CameraIsBusyPleaseConfirmWhetherThereAreOtherPrograms", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.Image_Recognition_Error:
                    strResult = FormatActiveFocusStatusText("str_ImageRecognitionError", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.Operation_Does_Not_Support_Lens_Lock:
                    strResult = FormatActiveFocusStatusText("str_PleaseDisableLensLockAndTryAgain", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.Image_Recognition_Error2:
                    strResult = FormatActiveFocusStatusText("str_AutoFocusPicValueDetectionFail", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.Calibration_Failed2:
                    strResult = FormatActiveFocusStatusText("str_PleaseMakeSureToCalibrateInDarkEnvironment", strError);
                    break;
                case DeviceVM.ActiveFocusStatusEnums.Unknown:
                    strResult = FormatActiveFocusStatusText("str_ACUUnknownError", strError);
                    break;
                // Any enum value not listed above falls back to the taking-picture error message.
                default:
                    strResult = FormatActiveFocusStatusText("str_AFTakingPictureError", strError);
                    break;
            }

            return strResult;
        }
        /// <summary>
        /// Builds the message for strKey, appending an error-code suffix only when strError is not
        /// null.
        /// </summary>
        public static string FormatActiveFocusStatusText(string strKey, string strError = null)
        {
            // An empty key returns the empty string and skips the resource lookup, which would
            // otherwise fail.
            if (strKey == "")
            {
                return "";
            }
            string strResult = "";
            // Null and empty strError are treated differently. Null means no suffix at all, while
            // an empty string still produces a suffix, with "N/A" as the code.
            if (strError == null)
            {
                strResult = (string)Application.Current.FindResource(strKey);
            }
            else
            {
                string str_ErrorCode = (string)Application.Current.FindResource("str_ErrorCode");
                // The code is left-padded with zeros to two characters: "5" becomes "05", while
                // "12" and "123" are kept unchanged.
                string str_error = strError == "" ? "N/A" : strError.PadLeft(2, '0');
                string format = "(" + str_ErrorCode + str_error + ")";
                string str_ErrorMessage = string.Format(format);
                // The result is the message, a space, then the suffix, for example "<message>
                // (<label>05)" when strError is "5".
                strResult = (string)Application.Current.FindResource(strKey) + " " + str_ErrorMessage;
            }

            return strResult;

        }
    }
}
