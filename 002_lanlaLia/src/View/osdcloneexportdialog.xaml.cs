using System.Linq;
using System.Windows;
using System.Windows.Controls;
using lanlaLia.UIClass;
using lanlaLia.ViewModel;
using System.Windows.Threading;
using lanlaLia.Model;

namespace lanlaLia.View
{
    /// <summary>
    /// The dialog for OSDClone Export
    /// </summary>
    public partial class OSDCloneExportDialog : Window
    {
        #region Private Property

        private OSDCloneControlVM _vm;          // The VM from OSD Control 

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Constructor of OSDCloneExportDialog
        /// </summary>
        /// <param name="vm">The VM instance from OSD Control</param>
        public OSDCloneExportDialog(OSDCloneControlVM vm)
        {
            InitializeComponent();
            _vm = vm;

            // Next stays disabled until a radio click leaves a device selected.
            BTN_Next.IsEnabled = false;
            DG_DeviceList.ItemsSource = _vm.SelectDeviceColle;
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// This is Load Event
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ScreenHelper.SetWindowPositionOffset(this, 20, 20);
            // Support is checked on Loaded, each time the dialog is shown, so the list reflects
            // the devices connected now.
            _vm.CheckAllDeviceSupport();
        }

        /// <summary>
        /// This is a click event handler for BTN_Cancel
        /// </summary>
        private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// This is a click event handler for BTN_Next
        /// </summary>
        private void On_BTN_Next_Click(object sender, RoutedEventArgs e)
        {
            // Check if someone is selected
            var dev = _vm.SelectDeviceColle.FirstOrDefault(x => x.IsSelected);
            // Guards against Next being reached with nothing selected; the dialog simply stays
            // open.
            if (dev == null)
            {
                return;
            }

            // Check if Device Support 
            if (dev.OrigDevice.IsJsonRpcNoPassword)
            {
                // A device without a password is refused before the name prompt; the dialog stays
                // open so another device can be chosen.
                var title = (string)Application.Current.FindResource("str_SetupPasswordOnDevice");
                var content = (string)Application.Current.FindResource("str_ItRequiresPasswordTobeSet");
                MessageDialog.Show(title, content, false);
                return;
            }

            // The modal dialog for asking the name of OSD clone file
            OSDCloneInputView dlg = new OSDCloneInputView(dev);
            dlg.Owner = this;
            var result = dlg.ShowDialog();
            if (result == true)
            {
                var customName = dlg.TXTBOX_Name.Text;
                
                // Export control
                var exportTask = dev.OSDCloneAsync(customName);

                // Do after Clone done. If success, add the file to list.
                var continueWork = exportTask.ContinueWith(x =>
                {
                    var vm = x.Result;
                    // Only a successful export adds the file to the list; any other result leaves
                    // the list unchanged.
                    if (vm.ExportResult == Model.OSDCloneResult.Success)
                    {
                        _vm.AddFile(vm, true);
                    }
                });

                // Closes the dialog right after starting the export; the file appears later, when
                // the task completes.
                DialogResult = true;
            }
        }

        /// <summary>
        /// This callback function will trigger when user select different device
        /// </summary>
        private void On_SelectRaidoButton_Click(object sender, RoutedEventArgs e)
        {
            // Next is enabled whenever any device is selected, whichever one it is.
            var dev = _vm.SelectDeviceColle.FirstOrDefault(x => x.IsSelected);
            if (dev == null)
            {
                BTN_Next.IsEnabled = false;
            }
            else
            {
                BTN_Next.IsEnabled = true;
            }
        }

        #endregion
    }
}
