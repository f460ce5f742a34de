/*
 * Opens the OMSC referer URL with Process.Start when the cloud link is clicked, and logs either
 * success or the exception type and message.
 */
using System.Windows;
using System.Windows.Controls;
using lanlaLia.Tool;

namespace lanlaLia.View
{
    /// <summary>
    /// UserInformationView.xaml 的互動邏輯
    /// </summary>
    public partial class UserInformationView : UserControl
    {
        public UserInformationView()
        {
            InitializeComponent();
        }

        private void On_OmsCloud_Click(object sender, RoutedEventArgs e)
        {
            string url = GlobalControl.OmscCtrl.OMSC_Referer_URL;
            try
            {
                // A failure to start the process is caught and only logged, and nothing is shown
                // to the user.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
                WriteLog(nameof(On_OmsCloud_Click), "Open " + url);
            }
            catch (System.Exception ex)
            {
                WriteLog(nameof(On_OmsCloud_Click), "Open " + url + " failed, " + ex.GetType().Name + ":" + ex.Message);
            }
        }

        /// <summary>
        /// Log lines are tagged with the view name and method so they can be told apart in the
        /// monitor output.
        /// </summary>
        private static void WriteLog(string method, string log) =>
            SingletonCmd.Instance.BroadcastMsg("<MONITOR> <UserInformationView> [" + method + "]:" + log);
    }
}
