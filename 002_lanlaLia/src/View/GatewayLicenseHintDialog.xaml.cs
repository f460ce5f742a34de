/*
 * Shows a modal license hint dialog, owned by the given window or else by the most recent window
 * that is not itself a hint. Its contact button opens the contact dialog with this hint as owner,
 * and OK closes it with a true result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace lanlaLia.View
{
    /// <summary>
    /// Interaction logic for GatewayLicenseHintDialog.xaml
    /// </summary>
    public partial class GatewayLicenseHintDialog : Window
    {
        public static void Show(Window owner = null)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var dlg = new GatewayLicenseHintDialog() { Owner = owner ?? GetLastWindow() };
                lanlaLia.Tool.DialogMask.ShowDialogWithMask(dlg);
            });
        }

        private static Window GetLastWindow()
        {
            try
            {
                List<Window> windows = System.Windows.Application.Current.Windows.OfType<Window>().ToList();
                // Excluding this type keeps a hint from owning another hint. If listing windows
                // throws, null is returned and no owner is set.
                windows.RemoveAll(x => x.GetType() == typeof(GatewayLicenseHintDialog));
                var wnd = windows.LastOrDefault();
                return wnd;
            }
            catch
            {
                return null;
            }
        }

        public GatewayLicenseHintDialog()
        {
            InitializeComponent();
        }
        private void On_ContactUs_Click(object sender, RoutedEventArgs e)
        {
            lanlaLia.View.ContactUsDialog.Show(this);
        }
        private void On_OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
