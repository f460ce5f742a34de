/*
 * Asks for a gateway sign-in through a modal dialog and reports the choice as a bool: Sign In
 * gives true, while Cancel or any other non-true result gives false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace lanlaLia.View
{
    /// <summary>
    /// Interaction logic for GatewaySignInDialog.xaml
    /// </summary>
    public partial class GatewaySignInDialog : Window
    {
        public static bool Show(Window owner = null)
        {
            // The flag is set inside the synchronous Invoke on the UI thread and read after it
            // returns, so callers on any thread get the dialog's answer.
            bool ret = false;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var dlg = new GatewaySignInDialog() { Owner = owner ?? GetLastWindow() };
                ret = lanlaLia.Tool.DialogMask.ShowDialogWithMask(dlg) == true;
            });
            return ret;
        }

        private static Window GetLastWindow()
        {
            try
            {
                List<Window> windows = System.Windows.Application.Current.Windows.OfType<Window>().ToList();
                // Other sign-in dialogs are excluded as owners, and an exception yields null.
                windows.RemoveAll(x => x.GetType() == typeof(GatewaySignInDialog));
                var wnd = windows.LastOrDefault();
                return wnd;
            }
            catch
            {
                return null;
            }
        }

        public GatewaySignInDialog()
        {
            InitializeComponent();
        }
        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void On_SignIn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
