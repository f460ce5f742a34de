/*
 * Runs the upload-device selection dialog. Each constructor builds a SelectUploadDeviceVM from the
 * given local grid item, or from null, binds it as DataContext and routes its command callback
 * here. On load it starts the asynchronous device list load and blocks on a modal loading window,
 * which the load's continuation closes. Only then does it fill all device items. The Apply command
 * applies the view model's choices and closes the dialog with a true result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OMSGateway.View.ViewModel;
using OMSGateway.Model;
using OMSGateway.Model.Data;
using OMSGateway.Model.Utility;
using OMSGateway.View.Component.PageElement;
using Mivatix.Utility.Model;
using Mivatix.View.Component;
using Serilog;
using Mivatix.Utility.Model.Utility;
using OMSGateway.Model.Azure;
using Mivatix.Utility.Model.Gateway;
using System.Security.Policy;

namespace OMSGateway.View
{
    public partial class SelectUploadDeviceDailog
    {
        public SelectUploadDeviceDailog()
        {
            InitializeComponent();
            // InitializeComponent runs first in both constructors so the XAML tree exists before
            // Init sets the DataContext.
            Init(null);
        }

        public SelectUploadDeviceDailog(GridItemVM_Local local)
        {
            InitializeComponent();
            Init(local);

        }

        // Event Handler

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadingWindow loadingDlg = new LoadingWindow(30000)
            {
                Owner = this
            };

            _vm.LoadOmscDeviceList()
                .ContinueWith(x =>
                {
                    loadingDlg.CloseDialog();
                });

            // ShowDialog blocks here until the loading window is closed, so LoadAllDeviceItem
            // below runs only after that.
            loadingDlg.ShowDialog();

            _vm.LoadAllDeviceItem();
        }

        private void On_SV_Content_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var sv = (ScrollViewer)sender;
            // Wheel up gives a positive Delta, so offset 300 with Delta 120 scrolls to 180.
            // Marking the tunnelling preview event handled keeps inner controls from also acting
            // on the wheel.
            sv.ScrollToVerticalOffset(sv.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private void On_CommandAction(string cmdKey, SelectUploadDeviceVM sender)
        {
            if (sender == null)
            {
                return;
            }

            // Only the Apply key is acted on; setting DialogResult on a window opened with
            // ShowDialog closes it.
            if (cmdKey == nameof(sender.CmdApply))
            {
                sender.Apply();
                DialogResult = true;
            }
        }

        public bool IsEdit
        {
            get
            {
                return _isEdit;
            }
            set
            {
                // The value is only stored; no change notification is raised.
                if (_isEdit != value)
                {
                    _isEdit = value;
                }
            }
        }

        // ========================================

        private void Init(GridItemVM_Local local)
        {
            _vm = new SelectUploadDeviceVM(local);
            DataContext = _vm;

            _vm.CommandAction = On_CommandAction;
        }

        private SelectUploadDeviceVM _vm;
        private bool _isEdit;
    }
}
