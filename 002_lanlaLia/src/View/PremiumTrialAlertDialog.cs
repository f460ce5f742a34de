/*
 * Alert dialog that shows a free-until date inside a localized announcement and closes with a true
 * result when its button is clicked.
 */
using lanlaLia.Tool;
using lanlaLia.View;
using lanlaLia.View.Component;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// PremiumTrialAlertDialog.xaml 的互動邏輯
    /// </summary>
    public partial class PremiumTrialAlertDialog : Window
    {
        public PremiumTrialAlertDialog()
        {
            InitializeComponent();
        }

        public void SetTextOfFreeUntil(string strDateOfFreeUntil)
        {
            try
            {
                // The resource text is used as a format string with the date as {0}. A missing
                // resource or a format error is swallowed and leaves textFreeUntil unchanged.
                string? strContent = Application.Current.FindResource("str_Announcement_1") as string;
                textFreeUntil.Text = string.Format(strContent, strDateOfFreeUntil);
            }
            catch
            { }
        }

        private void On_BTN_GotIt_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
