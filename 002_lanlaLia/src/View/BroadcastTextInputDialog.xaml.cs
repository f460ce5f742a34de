/*
 * Modal text input dialog whose OK button sets DialogResult to true, which closes the window and
 * makes ShowDialog return true to its caller.
 */
using System.Windows;

namespace lanlaLia.View
{
    /// <summary>
    /// BroadcastTextInputDialog.xaml 的互動邏輯
    /// </summary>
    public partial class BroadcastTextInputDialog
    {
        #region - Constructors -

        /// <summary> 建構 </summary>
        public BroadcastTextInputDialog()
        {
            this.InitializeComponent();
        }

        #endregion

        #region - Event -

        private void On_BTN_OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        #endregion
    }
}
