using System.ComponentModel;
using System.Windows;
using OMSGateway.Model.Utility;

namespace OMSGateway.View.Component.Element
{
    /// <summary>
    /// Modal loading window that only CloseDialog can close. Dialogs shown during the loading steps
    /// are owned by it through VM.
    /// </summary>
    public partial class CusLoadingWindow : Window
    {
        private bool _canClose;

        internal IVMOfDialogHelper VM { get; }

        public CusLoadingWindow()
        {
            InitializeComponent();
            _canClose = false;
            var vm = new CustomDialogVM(this);
            VM = vm;
            DataContext = vm;
        }

        /// <summary>
        /// May be called from any thread; it returns once the window has closed.
        /// </summary>
        public void CloseDialog()
        {
            Dispatcher.Invoke(() =>
            {
                _canClose = true;
                Close();
            });
        }

        private void On_Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_canClose)
            {
                e.Cancel = true;
            }
        }
    }
}
