/*
 * Drives serial control of one OC hub sub-device through an OCHubControlVM created here. The view
 * model reports commands back through On_CommandAction, and the window adds one button per input
 * source. On load, monitoring starts on a worker thread while a modal loading window blocks the
 * UI. Afterwards the window closes with an alert if the device reports a JSON-RPC password error.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// OChubControlDialog.xaml 的互動邏輯
    /// </summary>
    public partial class OChubControlDialog : Window
    {
        ViewModel.OCHubControlVM _vm = null;
        public OChubControlDialog(ViewModel.OCHubSubDeviceVM subDevice)
        {
            // The view model exists before InitializeComponent, so bindings resolve against it
            // once DataContext is set.
            _vm = new ViewModel.OCHubControlVM(subDevice, null);
            InitializeComponent();
            this.DataContext = _vm;
            _vm.CommandAction = this.On_CommandAction;
            // One button per input source, as the device view lists them: the name shown, the
            // write number sent.
            foreach (Model.InputSourceEnum source in _vm.InputSourceColle)
            {
                Button button = new Button() { Content = Model.InputSourceEnumerator.GetString(source), Tag = Model.InputSourceEnumerator.ConvertWriteNumber(source), Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(0, 6, 6, 0) };
                button.Click += On_BTN_InputSource_Click;
                this.LB_InputSource.Items.Add(button);
            }
        }

        private void On_BTN_InputSource_Click(object sender, RoutedEventArgs e)
        {
            // Tag carries the write number stored when the button was built, so the button needs
            // no lookup of its input source.
            _vm.SubDevice.SendChangeInputSource((int)((Button)sender).Tag);
        }
        bool On_CommandAction(string cmdKey, ViewModel.OCHubControlVM sender)
        {
            switch (cmdKey)
            {
                case "CmdClose":
                    // Monitoring is stopped before the window closes so the sub-device is not left
                    // being polled.
                    _vm.StopMonitorSubDevice();
                    this.Close();
                    break;
                case "CmdLogClear":
                    Analytics.WriteEvent(AnalyticsEvents.OCHubRS232Control_MessageClear, null);
                    sender.ClearConsoleLog();
                    break;

                case "CmdShowCustomCommandList":
                    Analytics.WriteEvent(AnalyticsEvents.OCHubRS232Control_CustomCommand_Edit, null);
                    sender.ShowCustomCommandListDialog(this);
                    break;
                default:
                    break;
            }
            // Returns true for every key, including unknown ones that fall to default.
            return true;
        }

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // show Loading window and start a thread to query
            // after ending stop show loading window
            var loading = new Component.LoadingWindow(30000);

            loading.Owner = this;
            // SpinUntil with a predicate that is never true just waits its 500 ms timeout. After
            // that, the worker starts monitoring and closes the loading window from that thread.
            System.Threading.Tasks.Task.Run(() => {
                System.Threading.SpinWait.SpinUntil(() => false, 500);
                _vm.StartMonitorSubDevice(true);
                loading.CloseDialog();
            });
            // ShowDialog blocks here until CloseDialog runs, so the password check below sees the
            // state left by StartMonitorSubDevice.
            loading.ShowDialog();

            if (_vm.OCHubDevice.IsJsonRpcPasswordError)
            {
                this.ShowUpgradeOCHubAlert();
                this.Close();
            }
        }

        private void On_TXT_ConsoleLog_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Keeps the newest log line in view each time the console text changes.
            this.SV_ConsoleLog.ScrollToEnd();
        }

        void ShowUpgradeOCHubAlert()
        {
            var msg = (string)Application.Current.FindResource("str_PleaseUpgradeOCH100version");
            var btnText = (string)Application.Current.FindResource("str_Close");
            // Uses the three-argument overload, so msg becomes the window title, the body is empty
            // and the single button reads the close text.
            MessageDialog.Show(msg,"",btnText);
        }


    }
}
