using System;
using System.Windows;

namespace OMSGateway.View.Component.Element
{
    /// <summary>
    /// Modal dialog with a title, any content and OK (plus Cancel when there is a confirm check).
    /// OK closes with true only when the confirm check, if any, accepts.
    /// </summary>
    public partial class CustomDialog : Window
    {
        private readonly Func<CustomDialogVM, bool> _onConfirmCheck;

        internal CustomDialogVM VM { get; }

        internal CustomDialog(Func<CustomDialogVM, bool> onConfirmCheck)
        {
            InitializeComponent();
            _onConfirmCheck = onConfirmCheck;
            VM = new CustomDialogVM(this);
            DataContext = VM;
            BTN_Cancel.Visibility = onConfirmCheck == null ? Visibility.Collapsed : Visibility.Visible;
            CusTitle = null;
        }

        public string CusTitle
        {
            get { return TB_Title.Text; }
            set
            {
                TB_Title.Text = value;
                TB_Title.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The content shown between the title and the buttons.
        /// </summary>
        public new object Content
        {
            get { return CC_Content.Content; }
            set { CC_Content.Content = value; }
        }

        private void On_BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (_onConfirmCheck == null || _onConfirmCheck(VM))
            {
                DialogResult = true;
            }
        }

        private void On_BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
