/*
 * Opens a modal dialog for changing the app password and binds it to a ChangeAppPasswordVm. The
 * static Show runs on the UI thread and picks an owner window before it opens the dialog.
 * Validation is triggered when focus leaves the current-password and confirm-password fields. Save
 * hands the work to the view-model and then closes the dialog.
 */
using System.Linq;
using System.Windows;
using lanlaLia.ViewModel;
using lanlaLia.Tool;

namespace lanlaLia.View
{
    public partial class ChangeAppPasswordDialog
    {
        public static void Show(Window owner = null)
        {
            // Dispatcher.Invoke is synchronous, so this runs on the UI thread even when called
            // from a worker thread, and Show returns only after the dialog closes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                ChangeAppPasswordDialog dialog = new ChangeAppPasswordDialog { Owner = owner ?? GetLastWindow() };

                dialog.ShowDialogWithMask();
            });
        }

        private static Window GetLastWindow()
        {
            try
            {
                var windows = Application.Current.Windows.OfType<Window>().ToList();
                // Instances of this dialog are dropped so an open copy never becomes the owner of
                // a new one.
                windows.RemoveAll(x => x.GetType() == typeof(ChangeAppPasswordDialog));
                return windows.LastOrDefault();
            }
            catch
            {
                // If the window list can't be read, the dialog simply opens without an owner.
                return null;
            }
        }


        private readonly ChangeAppPasswordVm _vm = new ChangeAppPasswordVm();

        public ChangeAppPasswordDialog()
        {
            InitializeComponent();
            DataContext = _vm;
        }

        private void On_CurrentPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            _vm.RefreshCurrentError();
        }

        private void On_ConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The mismatch error is set only when focus leaves the field, not on each keystroke.
            _vm.IsConfirmError = !_vm.IsConfirmMatched;
        }


        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void On_Save_Click(object sender, RoutedEventArgs e)
        {
            _vm.Save();
            // DialogResult is set only after Save returns, so an exception from Save leaves the
            // dialog open.
            DialogResult = true;
        }
    }
}
