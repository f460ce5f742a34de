/*
 * Shows an error list bound to the given view model. The OK button closes it with true, and Cancel
 * closes it with false.
 */
using System.Windows;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// ErrorListDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ErrorListDialog : Window
    {
        private ErrorListDialogVM _vm;
        public ErrorListDialog(ErrorListDialogVM vm)
        {
            _vm = vm;
            // DataContext is set before InitializeComponent, so the bindings already find the view
            // model when the XAML loads.
            this.DataContext = _vm;
            InitializeComponent();
        }

        private void On_BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
