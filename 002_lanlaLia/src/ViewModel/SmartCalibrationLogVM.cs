using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using System;
using System.Windows;
using System.Windows.Media;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// One smart calibration log entry (Active Focus, ACU or camera auto-tune) with the result it
    /// points to.
    /// </summary>
    public class SmartCalibrationLogVM : ViewModelBase
    {
        private readonly SmartCalibrationLogModel _model;
        private bool _isSuccess;
        private bool _isError;
        private ImageSource _afResultBeforeImageSource;
        private ImageSource _afResultAfterImageSource;
        private CommandBase _cmdViewAFResult;

        public SmartCalibrationLogVM(SmartCalibrationLogModel model)
        {
            _model = model;
        }

        public string DeviceName { get { return _model.DeviceName; } }
        public string CreatorName { get { return _model.CreatorName; } }
        public DateTime StartTime { get { return _model.StartTime; } }
        public DateTime EndTime { get { return _model.EndTime; } }
        public string StartTimeText { get { return CulturesHelper.GetLocalDateTimeFormat(StartTime, true, SettingsManager.Instance.IsTwentyFourFormat, true, false); } }
        public string EndTimeText { get { return CulturesHelper.GetLocalDateTimeFormat(EndTime, true, SettingsManager.Instance.IsTwentyFourFormat, true, false); } }
        public bool IsActiveFocus { get { return _model.CommandType == SmartCalibrationLogModel.CommandTypeName_AF; } }

        public string CommandTypeText
        {
            get
            {
                string key = _model.CommandType == SmartCalibrationLogModel.CommandTypeName_AF ? "str_ActiveFocus"
                           : (_model.CommandType == SmartCalibrationLogModel.CommandTypeName_ACU ? "str_ActiveColorUniformity" : "str_CameraAutoTune");
                return Application.Current?.TryFindResource(key) as string ?? _model.CommandType;
            }
        }
        public bool IsSuccess
        {
            get { return _isSuccess; }
            set { if (_isSuccess != value) { _isSuccess = value; RaisePropertyChanged("IsSuccess"); } }
        }
        public bool IsError
        {
            get { return _isError; }
            set { if (_isError != value) { _isError = value; RaisePropertyChanged("IsError"); } }
        }
        public ImageSource AFResultBeforeImageSource
        {
            get { return _afResultBeforeImageSource; }
            set { _afResultBeforeImageSource = value; RaisePropertyChanged("AFResultBeforeImageSource"); }
        }
        public ImageSource AFResultAfterImageSource
        {
            get { return _afResultAfterImageSource; }
            set { _afResultAfterImageSource = value; RaisePropertyChanged("AFResultAfterImageSource"); }
        }

        public CommandBase CmdViewAFResult { get { return _cmdViewAFResult ?? (_cmdViewAFResult = new CommandBase(x => CommandAction?.Invoke("CmdViewAFResult", this), null)); } }
        public Func<string, SmartCalibrationLogVM, bool> CommandAction { get; set; }

        /// <summary>
        /// Reads the result record the log points to: success or error and, for Active Focus, the
        /// pictures before and after.
        /// </summary>
        public void LoadLogData()
        {
            switch (_model.CommandType)
            {
                case SmartCalibrationLogModel.CommandTypeName_AF:
                    ActiveFocusDataModel afData = new ActiveFocusDataModel();
                    if (SmartCalibrationFileHelper.Instance.GetDataModelByDataID(ref afData, _model.DataID))
                    {
                        IsSuccess = afData.Status == DeviceVM.ActiveFocusStatusEnums.Success;
                        IsError = !IsSuccess;
                        if (!string.IsNullOrEmpty(afData.Base64Pic_Before))
                            AFResultBeforeImageSource = ImageConverter.Base64ToImageSource(afData.Base64Pic_Before);
                        if (!string.IsNullOrEmpty(afData.Base64Pic_After))
                            AFResultAfterImageSource = ImageConverter.Base64ToImageSource(afData.Base64Pic_After);
                    }
                    break;
                case SmartCalibrationLogModel.CommandTypeName_ACU:
                    ACUDataModel acuData = new ACUDataModel();
                    if (SmartCalibrationFileHelper.Instance.GetDataModelByDataID(ref acuData, _model.DataID))
                    {
                        IsSuccess = acuData.IsSuccess;
                        IsError = acuData.IsError;
                    }
                    break;
                case SmartCalibrationLogModel.CommandTypeName_CA:
                    CameraAutoTuneDataModel caData = new CameraAutoTuneDataModel();
                    if (SmartCalibrationFileHelper.Instance.GetDataModelByDataID(ref caData, _model.DataID))
                    {
                        IsSuccess = caData.IsSuccess;
                        IsError = caData.IsError;
                    }
                    break;
            }
        }
    }
}
