/*
 * Dialog window that asks for a new name, starting with the old name selected in its text box. The
 * OK button stays disabled while the box is empty, and OK or Cancel sets DialogResult for the
 * caller.
 */
using System.Windows;
using System.Windows.Controls;
using lanlaLia.View;

namespace lanlaLia.View
{
    /// <summary>
    /// MapRenameDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MapRenameDialog : Window
    {
        public MapRenameDialog(string oldName)
        {
            InitializeComponent();
            TXTBOX_Rename.Text = oldName;
        }

        private void On_OK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }

        private void On_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void On_TXTBOX_Rename_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an empty string disables OK, so a whitespace-only name is still accepted.
            if (TXTBOX_Rename.Text == "")
            {
                this.BTN_Yes.IsEnabled = false;
            }
            else
            {
                this.BTN_Yes.IsEnabled = true;
            }
        }

        private void On_TXTBOX_Rename_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting all of the prefilled name lets the first keystroke replace it.
            this.TXTBOX_Rename.SelectAll();
            this.TXTBOX_Rename.Focus();
        }
    }
}
