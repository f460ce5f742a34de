/*
 * Shows before-and-after images of an active focus run, either for a live device view model or
 * rebuilt from a calibration log entry. The log constructor keeps the log's images in fields and
 * copies its start and end times into a new device view model. The Loaded handler then fills the
 * image properties, decoding the device's Base64 strings when no log images were kept.
 */
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lanlaLia.View
{
    /// <summary>
    /// ActiveFocusResultPictureDialog.xaml 的互動邏輯
    /// </summary>
    public partial class ActiveFocusResultPictureDialog : Window
    {
        SmartCalibrationDeviceVM _vm;
        ImageSource _afBefore = null;
        ImageSource _afAfter = null;

        public ActiveFocusResultPictureDialog(SmartCalibrationDeviceVM vm)
        {
            InitializeComponent();
            _vm = vm;
            this.DataContext = _vm;
        }

        public ActiveFocusResultPictureDialog(SmartCalibrationLogVM log)
        {
            InitializeComponent();
            _vm = new SmartCalibrationDeviceVM(log.DeviceName);
            _afAfter = log.AFResultAfterImageSource;
            _afBefore = log.AFResultBeforeImageSource;
            _vm.AFDataContext.AFStartTime = log.StartTime;
            _vm.AFDataContext.AFFinishTime = log.EndTime;
            this.DataContext = _vm;
            // Log entries relabel the title with the history-view string resource.
            TXT_Title.Text = (string)Application.Current.FindResource("str_HistoryView");
        }

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both fields are null for the device constructor or for a log with no images; either
            // case falls back to decoding.
            if(_afBefore == null && _afAfter == null)
            {
                _vm.AFDataContext.AFResultBeforeImageSource = UIClass.ImageConverter.Base64ToImageSource(_vm.OriginalDevice.Base64ActiveFocusBefore);
                _vm.AFDataContext.AFResultAfterImageSource = UIClass.ImageConverter.Base64ToImageSource(_vm.OriginalDevice.Base64ActiveFocusAfter);
            }
            else
            {
                _vm.AFDataContext.AFResultBeforeImageSource = _afBefore;
                _vm.AFDataContext.AFResultAfterImageSource = _afAfter;
            }
        }

        private void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
