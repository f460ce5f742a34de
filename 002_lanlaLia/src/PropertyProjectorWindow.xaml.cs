using System.Windows;
using lanlaLia.ViewModel;

namespace lanlaLia
{
    /// <summary>
    /// Device properties (name, protocol, passwords, group tags, map, note) over DevicePropertyVM.
    /// The changes reach the device only on Save, and IsOKCancle then tells the caller to save.
    /// </summary>
    public partial class PropertyProjectorWindow : Window
    {
        private readonly DevicePropertyVM _vm;

        public PropertyProjectorWindow(DeviceVM device, GroupVM rootGroup)
        {
            this.InitializeComponent();
            _vm = new DevicePropertyVM(device, rootGroup);
            this.DataContext = _vm;
            _vm.BegingTestProtocolSelectable();
        }

        public bool IsOKCancle { get; set; }

        private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            IsOKCancle = false;
            this.Close();
        }

        private void On_BTN_Save_Click(object sender, RoutedEventArgs e)
        {
            if (!_vm.CheckDeviceName())
            {
                View.MessageDialog.Show((string)Application.Current.FindResource("str_DeviceNameEmpty"));
                return;
            }

            // A changed protocol is probed first; the device keeps its settings if it does not answer.
            if (_vm.IsProtocolChanged)
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
                bool isProtocolOK = _vm.CheckProtocol();
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                if (!isProtocolOK)
                {
                    View.MessageDialog.Show((string)Application.Current.FindResource("str_ErrorConnectFail"));
                    return;
                }
            }

            _vm.ApplyToDeviceVM();
            IsOKCancle = true;
            this.Close();
        }
    }
}
