/*
 * Shows a modal dialog whose rich text body is filled by the caller. Show copies the title, title
 * visibility and button labels from a MessageRichDialogInput. It then hands the dialog to
 * onAfterInit, which can reach the text box through GetRichTextBox, before calling ShowDialog on
 * the dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanlaLia.View
{
    /// <summary>
    /// MessageRichDialog.xaml 的互動邏輯
    /// </summary>
    public partial class MessageRichDialog : Window
    {


        public static bool? Show(MessageRichDialogInput input, Action<MessageRichDialog> onAfterInit)
        {
            bool? ret = null;
            Application.Current.Dispatcher.Invoke(() => {
                var dlg = new MessageRichDialog();
                dlg.Owner = GetLastWindow();
                dlg.Title = input.Title;

                dlg.TXT_Title.Visibility = input.IsShowTitle ? Visibility.Visible : Visibility.Collapsed;


                dlg.BTN_Yes.Content = input.YesContent;
                dlg.BTN_No.Content = input.NoContent;

                // Invoked unconditionally, so onAfterInit must not be null. It runs before
                // ShowDialog, so the content is in place when the window first appears.
                onAfterInit(dlg);

                ret = dlg.ShowDialog();
            });
            return ret;
        }

        static Window GetLastWindow()
        {
            Window ret = null;
            try
            {
                var windows = Application.Current.Windows.OfType<Window>().ToList();
                // Excludes only MessageRichDialog instances, so an open MessageDialog can still
                // become the owner.
                windows.RemoveAll(x => x.GetType() == typeof(MessageRichDialog));
                ret = windows.LastOrDefault();
            }
            catch { }
            return ret;
        }




        public MessageRichDialog()
        {
            InitializeComponent();
        }

        public System.Windows.Controls.RichTextBox GetRichTextBox()
        {
            return textRtb;
        }

        private void On_OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Marking every preview mouse press handled keeps clicks from reaching the rich text box,
        /// so it cannot be clicked into or selected by mouse.
        /// </summary>
        private void RichTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


    }
}
