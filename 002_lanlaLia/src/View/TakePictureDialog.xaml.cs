/*
 * Shows a device picture dialog bound to the given device view model. When it loads, it takes a
 * picture behind a modal loading window that closes once the capture task ends.
 */
using System.Windows;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// TakePictureDialog.xaml 的互動邏輯
    /// </summary>
    public partial class TakePictureDialog : Window
    {
        private SmartCalibrationDeviceVM _vm;

        public TakePictureDialog(SmartCalibrationDeviceVM vm)
        {
            InitializeComponent();
            _vm = vm;
            DataContext = _vm;
        }

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            Component.LoadingWindow dlg = new Component.LoadingWindow(30000);
            dlg.Owner = this;
            // The continuation runs whether the capture succeeds or fails, so the loading window
            // is always asked to close.
            var t1 = _vm.TakePictureAsync().ContinueWith(x =>
            {
                dlg.CloseDialog();
            });
            dlg.ShowDialog();
        }

        private void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
