/*
 * Dialog code-behind: OK closes it with a true result, and a hyperlink opens its address with an
 * external process.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace lanlaLia.View
{
    public partial class YoutubeBlockHintDialog
    {
        public YoutubeBlockHintDialog()
        {
            InitializeComponent();
        }

        void On_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        
        void On_Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled keeps the window from navigating to the link itself.
            e.Handled = true;
        }
    }
}
