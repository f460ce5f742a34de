/*
 * Collects a name and password for one device, tries to connect with that password, and closes
 * only when the connection succeeds. While the connection runs, a modal loading window blocks the
 * dialog. A continuation on the connect task records the outcome and closes that window, and the
 * outcome is read after the window closes. A wrong password colours the password box and keeps the
 * dialog open. Success hands the finished connect task to the caller through ResultTask.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.View;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// OSDCloneInputView.xaml 的互動邏輯
    /// </summary>
    public partial class OSDCloneInputView : Window
    {
        OSDCloneDeviceVM _vm = default(OSDCloneDeviceVM);

        public OSDCloneInputView(OSDCloneDeviceVM vm)
        {
            InitializeComponent();
            _vm = vm;

            // The password box is filled only when the device already has a non-empty password.
            if (vm.Password != "" && vm.Password != null)
            {
                PB_Password.Password = vm.Password;
            }

            // The Yes button stays disabled until UpdateUI sees text in both the name and password
            // fields.
            BTN_Yes.IsEnabled = false;
        }

        public OSDDataVM ResultData { get; set; }

        /// <summary>
        /// task
        /// </summary>
        public Task<JsonRpcEnumConnectionCode> ResultTask { get; set; }

        private void On_PB_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Restores the normal colour after a password-error colouring, as soon as the user
            // edits the password.
            PB_Password.Foreground = (SolidColorBrush)Application.Current.FindResource("AddDeviceTextBlockForegroundColorBrush");
            UpdateUI();
        }

        private void On_TXTBOX_Name_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateUI();
        }

        private void UpdateUI()
        {
            TXT_NameHint.Visibility = (TXTBOX_Name.Text == "") ? Visibility.Visible : Visibility.Hidden;
            TXT_PwHint.Visibility = (PB_Password.Password == "") ? Visibility.Visible : Visibility.Hidden;
            // Yes is enabled only when both the name and the password are non-empty.
            BTN_Yes.IsEnabled = !(TXTBOX_Name.Text == "" || PB_Password.Password == "");
        }

        private void On_OK_Click(object sender, RoutedEventArgs e)
        {
            bool isSuccess = false;
            bool isPasswordError = false;
            string showName = TXTBOX_Name.Text;

            LoadingWindow loadWnd = new LoadingWindow(30000);
            loadWnd.Owner = Application.Current.MainWindow;

            string pw = string.Copy(PB_Password.Password);
            // Connects with a copy of the typed password, not the device's stored one.
            var connTask = _vm.ConnectAsync(pw);

            connTask.ContinueWith(x =>
            {
                // Result rethrows if the connect faulted; the finally block still closes the
                // loading window.
                try
                {
                    // Any result other than Success or PasswordError shows a connection-failure
                    // message and leaves the dialog open.
                    switch (x.Result)
                    {
                        case JsonRpcEnumConnectionCode.Success:
                            isSuccess = true;
                            break;
                        case JsonRpcEnumConnectionCode.PasswordError:
                            isPasswordError = true;

                            break;
                        default:
                            string msgConnFail = (string)Application.Current.FindResource("str_ErrorConnectFail");
                            MessageDialog.Show(msgConnFail, "", false, null);
                            break;
                    }
                }
                finally
                {
                    // Closing the loading window here is what lets ShowDialog below return, so
                    // this must run even when reading the result throws.
                    loadWnd.CloseDialog();
                }
            });

            loadWnd.ShowDialog();

            // The flags are read only after ShowDialog returns, which is after the continuation
            // has set them and closed the window.
            if (isPasswordError)
                PB_Password.Foreground = (SolidColorBrush)Application.Current.FindResource("PasswordBoxErrorForeground");
            else if (isSuccess)
            {
                // The caller gets the completed task and can read its connection code.
                ResultTask = connTask;

                this.DialogResult = true;
            }
        }

        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            ResultData = null;
            this.DialogResult = false;
        }
    }
}
