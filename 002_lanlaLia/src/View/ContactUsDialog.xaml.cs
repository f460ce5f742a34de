/*
 * Shows a modal contact dialog over the most recent other window. Clicking a region opens the link
 * stored in its Tag and closes the dialog with a true result, while Close returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace lanlaLia.View
{
    /// <summary>
    /// Interaction logic for ContactUsDialog.xaml
    /// </summary>
    public partial class ContactUsDialog : Window
    {
        public static void Show(Window owner = null)
        {
            // Invoke runs the body synchronously on the UI thread, so callers on worker threads
            // can use Show.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var dlg = new ContactUsDialog() { Owner = owner ?? GetLastWindow() };
                lanlaLia.Tool.DialogMask.ShowDialogWithMask(dlg);
            });
        }

        private static Window GetLastWindow()
        {
            try
            {
                List<Window> windows = System.Windows.Application.Current.Windows.OfType<Window>().ToList();
                // Removing instances of this dialog type keeps a new contact dialog from being
                // owned by an older one. Any exception returns null, which leaves the dialog
                // without an owner.
                windows.RemoveAll(x => x.GetType() == typeof(ContactUsDialog));
                var wnd = windows.LastOrDefault();
                return wnd;
            }
            catch
            {
                return null;
            }
        }

        public ContactUsDialog()
        {
            InitializeComponent();
        }
        private void On_Region_Click(object sender, RoutedEventArgs e)
        {
            string strUrl = (sender as FrameworkElement)?.Tag as string;
            if (string.IsNullOrEmpty(strUrl))
                return;
            // The dialog closes before the launch, so a failed launch only produces a broadcast
            // monitor message.
            this.DialogResult = true;
            try
            {
                System.Diagnostics.Process.Start(strUrl);
            }
            catch (Exception err)
            {
                SingletonCmd.Instance.BroadcastMsg($"<MONITOR> <{nameof(ContactUsDialog)}> [{nameof(On_Region_Click)}]:{strUrl}:{err.Message}");
            }
        }
        private void On_Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
