/*
 * Shows a password hint in a modal dialog on the UI thread. The dialog's owner is the window
 * passed in, or else the most recently listed open window that is not itself a hint dialog. It is
 * displayed through DialogMask.
 */
using System.Linq;
using System.Windows;
using lanlaLia.Tool;

namespace lanlaLia.View
{
    /// <summary>
    /// 顯示密碼提示的對話框。
    /// </summary>
    public partial class PasswordHintDialog : Window
    {
        public PasswordHintDialog() => InitializeComponent();

        public static void Show(string hint, Window owner = null)
        {
            // Invoke runs the body on the UI thread and waits for it to finish, so callers on
            // other threads can use Show.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var dlg = new PasswordHintDialog
                {
                    Owner = owner ?? GetLastWindow(),
                    TxtHint = { Text = hint }
                };
                DialogMask.ShowDialogWithMask(dlg);
            });
        }

        /// <summary>回傳最後開啟且不是 PasswordHintDialog 的視窗。</summary>
        private static Window GetLastWindow()
        {
            try
            {
                var windows = Application.Current.Windows.OfType<Window>().ToList();
                // Hint dialogs are dropped from the list so that an already open hint dialog is
                // never picked as the owner.
                windows.RemoveAll(x => x.GetType() == typeof(PasswordHintDialog));
                return windows.LastOrDefault();
            }
            catch
            {
                // Any failure while reading the window list yields a null owner, and the dialog is
                // shown without one.
                return null;
            }
        }

        private void On_OK_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
