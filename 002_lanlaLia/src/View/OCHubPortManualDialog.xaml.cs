/*
 * Binds a caller-supplied OCHubPortManualVM as DataContext. The OK and Cancel buttons set
 * DialogResult true or false, which closes the window and tells the ShowDialog caller whether to
 * use the edited view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// OCHubPortManualDialog.xaml 的互動邏輯
    /// </summary>
    public partial class OCHubPortManualDialog : Window
    {
        ViewModel.OCHubPortManualVM _vm = null;
        public OCHubPortManualDialog( ViewModel.OCHubPortManualVM vm)
        {
            InitializeComponent();
            _vm = vm;
            this.DataContext = _vm;
        }

        private void On_Cancel_Clicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void On_OK_Clicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
