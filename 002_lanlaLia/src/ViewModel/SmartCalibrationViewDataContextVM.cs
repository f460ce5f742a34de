using lanlaLia.Common;
using System.Collections.ObjectModel;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Data context of SmartCalibrationView; the view builds its SmartCalibrationControl on each
    /// reload.
    /// </summary>
    public class SmartCalibrationViewDataContextVM : ViewModelBase
    {
        private bool _isVisible;
        private SmartCalibrationControlVM _smartCalibrationControl;

        public MainVM ParentVM { get; set; }

        public ObservableCollection<DeviceVM> ProjectorList { get { return ParentVM?.ProjectorList; } }

        public SmartCalibrationControlVM SmartCalibrationControl
        {
            get { return _smartCalibrationControl; }
            set { _smartCalibrationControl = value; RaisePropertyChanged("SmartCalibrationControl"); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { if (_isVisible != value) { _isVisible = value; RaisePropertyChanged("IsVisible"); } }
        }
    }
}
