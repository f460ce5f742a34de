/*
 * Asks the user whether to protect the app with a password. Set-up-now closes the dialog with true
 * and Skip closes it with false. Only a true result goes on to open SetAppPasswordDialog under the
 * same owner.
 */
using System.Linq;
using System.Windows;
using lanlaLia.Tool;

namespace lanlaLia.View
{
    public partial class ProtectAppDialog
    {
        public static void Show(Window owner = null)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProtectAppDialog dialog = new ProtectAppDialog { Owner = owner ?? GetLastWindow() };
                bool? dialogResult = dialog.ShowDialogWithMask();

                // GetValueOrDefault treats a null result, such as closing the window without a
                // button, the same as Skip.
                if (!dialogResult.GetValueOrDefault())
                {
                    return;
                }

                // SetAppPasswordDialog's result is ignored, and dialog.Owner may be null if no
                // owner window was found.
                _ = SetAppPasswordDialog.Show(dialog.Owner);
            });
        }

        private static Window GetLastWindow()
        {
            try
            {
                var windows = Application.Current.Windows.OfType<Window>().ToList();
                // Open ProtectAppDialog instances are excluded so one never owns another.
                windows.RemoveAll(x => x.GetType() == typeof(ProtectAppDialog));
                return windows.LastOrDefault();
            }
            catch
            {
                return null;
            }
        }

        public ProtectAppDialog()
        {
            InitializeComponent();
        }

        private void On_SetUpNow_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void On_Skip_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
