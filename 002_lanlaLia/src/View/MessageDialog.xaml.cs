/*
 * Shows modal message boxes from static Show overloads, which run on the application dispatcher
 * and return the result of ShowDialog. Each overload builds a new MessageDialog and picks its
 * owner through GetLastWindow when no owner is given. It then sets the title and message and shows
 * either the single OK button or the two-button panel. Dispatcher.Invoke is synchronous, so a
 * caller on any thread blocks until the dialog closes and then reads the DialogResult that the
 * click handlers set.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// MessageDialog.xaml 的互動邏輯
    /// </summary>
    public partial class MessageDialog : Window
    {
        #region Depenendency Property Define

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message",
                typeof(string), typeof(MessageDialog), new PropertyMetadata(""));

        public static readonly DependencyProperty IsOKCancelProperty =
            DependencyProperty.Register("IsOKCancel",
                typeof(bool), typeof(MessageDialog), new PropertyMetadata(false));
        #endregion

        public const string DefaultAppName = "Mivatix Management Suite";

        /// <summary>
        /// Shows message with the application name as title and a single OK button.
        /// </summary>
        public static bool? Show(string message)
        {
            // Passes DefaultAppName as the title, so the four-argument overload shows a single OK
            // button with an automatically chosen owner.
            return Show(DefaultAppName, message);
        }

        public static bool? Show(string title, string message, bool isOKCancel = false, Window owner = null)
        {
            bool? ret = null;
            // The result is written inside the delegate and is read only after Invoke returns, so
            // the caller never sees a value from before the dialog closed.
            Application.Current.Dispatcher.Invoke(() => {
                var dlg = new MessageDialog();
                // An explicit owner wins. With null, the dialog attaches to the most recent other
                // window, or to none if GetLastWindow finds nothing.
                dlg.Owner = owner ?? GetLastWindow();
                dlg.Title = title;
                dlg.Message = message;
                dlg.IsOKCancel = isOKCancel;

                // Exactly one of the two button groups is visible: isOKCancel false shows only
                // BTN_OK, and true shows only the panel.
                dlg.BTN_OK.Visibility = isOKCancel ? Visibility.Collapsed : Visibility.Visible;
                dlg.SP_OKCancelButton.Visibility = isOKCancel ? Visibility.Visible : Visibility.Collapsed;

                ret = dlg.ShowDialog();
            });
            return ret;
        }

        public static bool? Show(string title, string message, string yesContent, string noContent )
        {
            bool? ret = null;
            Application.Current.Dispatcher.Invoke(() => {
                var dlg = new MessageDialog();
                dlg.Owner = GetLastWindow();
                dlg.Title = title;
                dlg.Message = message;
                dlg.IsOKCancel = true;

                dlg.BTN_OK.Visibility = Visibility.Collapsed;
                dlg.SP_OKCancelButton.Visibility = Visibility.Visible;

                // Only the labels change; the two buttons keep whatever click handlers the markup
                // gives them.
                dlg.BTN_Yes.Content = yesContent;
                dlg.BTN_No.Content = noContent;

                ret = dlg.ShowDialog();
            });
            return ret;
        }

        public static bool? Show(string title, string message, string yesContent)
        {
            bool? ret = null;
            Application.Current.Dispatcher.Invoke(() => {
                var dlg = new MessageDialog();
                dlg.Owner = GetLastWindow();
                dlg.Title = title;
                dlg.Message = message;
                dlg.IsOKCancel = true;

                dlg.BTN_OK.Visibility = Visibility.Visible;
                dlg.SP_OKCancelButton.Visibility = Visibility.Collapsed;

                // Reuses the single OK button with a caller-supplied label, for example a "Close"
                // text passed in.
                dlg.BTN_OK.Content = yesContent;

                ret = dlg.ShowDialog();
            });
            return ret;
        }


        /// <summary>
        /// Skips every MessageDialog so a new dialog is never owned by another message box. It
        /// takes the last remaining entry of Application.Current.Windows. An empty list gives null,
        /// and any exception is swallowed and also gives null, leaving the dialog without an owner.
        /// </summary>
        static Window GetLastWindow()
        {
            Window ret = null;
            try
            {
                var windows = Application.Current.Windows.OfType<Window>().ToList();
                windows.RemoveAll(x => x.GetType() == typeof(MessageDialog));
                ret = windows.LastOrDefault();
            }
            catch { }
            return ret;
        }




        public MessageDialog()
        {
            InitializeComponent();
        }


        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public bool IsOKCancel
        {
            get { return (bool)GetValue(IsOKCancelProperty); }
            set { SetValue(IsOKCancelProperty, value); }
        }

        private void On_OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it, and the value becomes the return
            // of ShowDialog in Show.
            this.DialogResult = true;
        }

        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
