/*
 * Opens a modal dialog for setting a new app password through a SetAppPasswordVm. Show runs on the
 * UI thread, picks an owner, and reports whether the user saved. The confirm field is checked when
 * it loses focus.
 */
using System.Linq;
using System.Windows;
using lanlaLia.Tool;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    public partial class SetAppPasswordDialog
    {
        public static bool Show(Window owner = null)
        {
            // The lambda writes into this captured local, and because Invoke is synchronous it is
            // filled in before the return.
            bool ret = false;

            Application.Current.Dispatcher.Invoke(() =>
            {
                SetAppPasswordDialog dialog = new SetAppPasswordDialog { Owner = owner ?? GetLastWindow() };
                // A null result, such as a window closed without a button, becomes false.
                ret = dialog.ShowDialogWithMask().GetValueOrDefault();
            });

            return ret;
        }

        private static Window GetLastWindow()
        {
            try
            {
                var windows = Application.Current.Windows.OfType<Window>().ToList();
                windows.RemoveAll(x => x.GetType() == typeof(SetAppPasswordDialog));
                // Excludes instances of this dialog, then takes the last remaining entry of
                // Application.Current.Windows.
                return windows.LastOrDefault();
            }
            catch
            {
                return null;
            }
        }


        private readonly SetAppPasswordVm _vm = new SetAppPasswordVm();

        public SetAppPasswordDialog()
        {
            InitializeComponent();
            DataContext = _vm;
        }

        private void On_ConfirmPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // The error flag is set on focus loss only.
            _vm.IsConfirmError = !_vm.IsConfirmMatched;
        }


        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void On_Save_Click(object sender, RoutedEventArgs e)
        {
            _vm.Save();
            // DialogResult true is what makes Show return true, and it is reached only after Save
            // returns.
            DialogResult = true;
        }
    }
}
