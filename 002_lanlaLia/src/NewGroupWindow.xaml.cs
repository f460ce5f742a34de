/*
 * A dialog that asks for a group name. An empty name shows a localized message and returns focus
 * to the name box. A non-empty name closes the window with IsOKCancle set to true, and the close
 * button sets it to false. The caller reads IsOKCancle once the window has closed to tell the two
 * outcomes apart.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using lanlaLia.UIClass;
using lanlaLia.View;
using lanlaLia;

namespace lanlaLia
{
    /// <summary>
    /// NewGroupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class NewGroupWindow : Window
    {
        public NewGroupWindow()
        {
            this.InitializeComponent();
            Analytics.TrackEvent("screen", new Dictionary<string, string> { { "name", "NewGroupWindow.xaml" } });
        }
        /// <summary>
        /// This is true only after a successful Add. Setting it after Close still works because the
        /// rest of the handler runs before the caller's ShowDialog returns.
        /// </summary>
        public bool IsOKCancle { get; set; }
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            this.IsOKCancle = false;
        }
        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            this.IsEnabled = false;
            // Only the exact empty string is rejected, so a name made only of spaces is accepted.
            if (this.GroupName.Text == "")
            {
                var msg = (string)Application.Current.FindResource("str_GroupNameEmpty");
                MessageDialog.Show(msg, "", false, null);
                this.IsEnabled = true;
                this.GroupName.Focus();
                this.Cursor = Cursors.Arrow;
            }
            else
            {
                this.IsEnabled = true;
                this.Cursor = Cursors.Arrow;
                this.Close();
                IsOKCancle = true;
            }
        }
    }
}
