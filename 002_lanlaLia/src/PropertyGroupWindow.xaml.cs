/*
 * Dialog that shows a group's name and memo for editing, disabling the memo box when the memo is
 * "Root Group". Modify refuses an empty name, and IsOKCancle tells the caller whether Modify
 * (true) or Close (false) ended the dialog.
 */
using System.Windows;

namespace lanlaLia
{
    public partial class PropertyGroupWindow : Window
    {
        public PropertyGroupWindow(string name, string memo)
        {
            this.InitializeComponent();

            GroupName.Text = name;
            Memo.Text = memo;
            if (memo == "Root Group")
            {
                Memo.IsEnabled = false;
            }

            Analytics.TrackEvent("screen", new System.Collections.Generic.Dictionary<string, string> { { "name", "PropertyGroupWindow.xaml" } });
        }

        /// <summary>
        /// Set only by the two buttons; stays false if the window is closed any other way.
        /// </summary>
        public bool IsOKCancle { get; set; }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            IsOKCancle = false;
        }

        private void Btn_Modify_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            this.IsEnabled = false;

            // Only an exactly empty string is refused; a name of spaces passes.
            if (GroupName.Text == "")
            {
                string str = (string)Application.Current.FindResource("str_GroupNameEmpty");
                View.MessageDialog.Show(str, "", false, null);
                this.IsEnabled = true;
                GroupName.Focus();
                Cursor = System.Windows.Input.Cursors.Arrow;
            }
            else
            {
                // The window is re-enabled and the cursor restored before closing.
                this.IsEnabled = true;
                Cursor = System.Windows.Input.Cursors.Arrow;
                this.Close();
                IsOKCancle = true;
            }
        }
    }
}
