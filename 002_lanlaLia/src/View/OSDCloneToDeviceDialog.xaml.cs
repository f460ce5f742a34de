/*
 * Runs a two-step clone wizard over the view model's device list. In the export step the user
 * picks one source device and names an image, then waits on a loading window while that device
 * exports it. On success the image is added to the view model as the only selected file, and the
 * dialog switches to the import step. There the ticked destination devices are connected in
 * parallel and checked for password errors, then each is sent the chosen image. Both grids show
 * the same device collection, and _isStepImport decides which grid's header checkbox the row
 * checkboxes refresh.
 */
using lanlaLia.UIClass;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// Interaction logic for OSDCloneToDeviceDialog.xaml
    /// </summary>
    public partial class OSDCloneToDeviceDialog : Window
    {
        lanlaLia.ViewModel.OSDCloneControlVM _vm;
        /// <summary>
        /// Becomes true once the export attempt finishes, successful or not, so row checkbox events
        /// refresh the destination grid's header instead of the source grid's.
        /// </summary>
        bool _isStepImport = false;
        /// <summary>
        /// Image chosen for import; ShowImportView sets it and On_BTN_Clone_Click passes it to each
        /// destination device's import.
        /// </summary>
        lanlaLia.ViewModel.OSDDataVM _selData;
        public OSDCloneToDeviceDialog(lanlaLia.ViewModel.OSDCloneControlVM vm)
        {
            InitializeComponent();
            _vm = vm;
            // Clearing every file's selection lets ShowImportView identify the freshly exported
            // image as the single selected file.
            foreach(var iter in _vm.OSDDataFileColle)
            {
                iter.IsSelected = false;
            }
            this.BTN_Next.IsEnabled = false;
            this.BTN_Clone.IsEnabled = false;
            DG_DeviceList.ItemsSource = DG_DestDeviceList.ItemsSource = _vm.SelectDeviceColle;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this._vm.CheckAllDeviceSupport();
        }

        private void On_SelectRaidoButton_Click(object sender, RoutedEventArgs e)
        {
            // Next is enabled when at least one device in the shared collection is selected, and
            // Next then uses the first such device.
            var selctedDevice = _vm.SelectDeviceColle.FirstOrDefault(x => x.IsSelected);
            if(selctedDevice == null)
            {
                BTN_Next.IsEnabled = false;
            }
            else
            {
                BTN_Next.IsEnabled = true;
            }
        }

        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            var state = chk.IsChecked;
            // A null state after the click is treated like unchecking: every device is cleared and
            // the box is forced back to unchecked.
            if (state == null)
            {
                _vm.SelectDeviceColle.ToList().ForEach(p => p.IsSelected = false);
                chk.IsChecked = false;
            }
            else if (state == true)
            {
                // Checking all selects only devices whose IsSupport is true; with three devices of
                // which two are supported, two end up selected.
                foreach (var device in _vm.SelectDeviceColle.ToList())
                {
                    if (device.IsSupport == true)
                        device.IsSelected = true;
                }
                chk.IsChecked = true;
            }
            else
            {
                _vm.SelectDeviceColle.ToList().ForEach(p => p.IsSelected = false);
            }
        }
        void updatcheckAll(DataGrid source)
        {
            // Finds the header checkbox by walking the grid's visual tree. If the header presenter
            // or checkbox isn't found, neither the checkbox nor the Clone button changes.
            var header = LayoutTreeHelper.GetVisualChild2<System.Windows.Controls.Primitives.DataGridColumnHeadersPresenter>(source, v => v.Name == "PART_ColumnHeadersPresenter");
            if(header != null)
            {
                var checkbox = LayoutTreeHelper.GetVisualChild2<CheckBox>(header, v => v.Name == "chkSelectAll");
                if(checkbox != null)
                {
                    int selCount = _vm.SelectDeviceColle.ToList().FindAll(p => p.IsSelected).Count();
                    int allcount = _vm.SelectDeviceColle.ToList().Count();
                    // No selection or an empty list unchecks the header, and all selected checks
                    // it. A partial selection such as 2 of 3 sets it to indeterminate (null).
                    if (selCount == 0 || allcount == 0)
                        checkbox.IsChecked = false;
                    else if(selCount == allcount)
                        checkbox.IsChecked = true;
                    else
                        checkbox.IsChecked = null;

                    if(selCount > 0) {
                        this.BTN_Clone.IsEnabled = true;
                    } else {
                        this.BTN_Clone.IsEnabled = false;
                    }
                }
            }
        }
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk == null)
                return;
            var item = chk.DataContext as OSDCloneDeviceVM;
            if (item != null)
                item.IsSelected = true;
            if(_isStepImport)
            {
                updatcheckAll(this.DG_DestDeviceList);
            }
            else
            {
                updatcheckAll(this.DG_DeviceList);
            }
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            if (chk == null)
                return;
            var item = chk.DataContext as OSDCloneDeviceVM;
            if (item != null)
                item.IsSelected = false;
            if (_isStepImport)
            {
                updatcheckAll(this.DG_DestDeviceList);
            }
            else
            {
                updatcheckAll(this.DG_DeviceList);
            }
        }

        private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void On_BTN_Next_Click(object sender, RoutedEventArgs e)
        {
            var selDevice = _vm.SelectDeviceColle.FirstOrDefault(x => x.IsSelected);
            if (selDevice == null)
                return;

            // Devices reporting no JSON-RPC password stop here with a message, and the wizard
            // stays on this step.
            if(selDevice.OrigDevice.IsJsonRpcNoPassword == true)
            {
                var title = (string)Application.Current.FindResource("str_SetupPasswordOnDevice");
                var message = (string)Application.Current.FindResource("str_ItRequiresPasswordTobeSet");
                MessageDialog.Show(title, message);
                return;
            }

            var inputWnd = new OSDCloneInputView(selDevice);
            inputWnd.Owner = this;
            var result = inputWnd.ShowDialog();
            if (result != true)
                return;
            string imageName = inputWnd.TXTBOX_Name.Text;
            LoadingWindow loadWnd = new LoadingWindow(30000);
            loadWnd.Owner = this;
            var task = selDevice.OSDCloneAsync(imageName);
            // The continuation runs off the UI thread while ShowDialog below keeps the UI modal
            // until the continuation closes the loading window.
            task.ContinueWith((x) =>
            {
                // Result rethrows if the export task faulted; the finally block still closes the
                // loading window.
                try
                {
                    var data = x.Result;
                    if (data.ExportResult == lanlaLia.Model.OSDCloneResult.Success)
                    {
                        _vm.AddFile(data, true);
                        data.IsSelected = true;
                        // The source is deselected because the destination grid shows the same
                        // collection; otherwise it would start out ticked as a destination.
                        selDevice.IsSelected = false;

                        ShowImportView();
                    }
                }
                finally
                {
                    loadWnd.CloseDialog();
                    _isStepImport = true;
                }
            });
            loadWnd.ShowDialog();

        }
        private void On_BTN_Clone_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new LoadingWindow(30000);
            wnd.Owner = this;
            var selDevice = _vm.SelectDeviceColle.Where(x => x.IsSelected == true).ToList();

            // Auto connect device 
            List<Task<lanlaLia.Interface.JsonRpcEnumConnectionCode>> connTasks = new List<Task<lanlaLia.Interface.JsonRpcEnumConnectionCode>>();
            foreach (var iter in selDevice)
            {
                // Each password is copied and a connection is started for every selected device
                // before any waiting, so the connections run in parallel.
                string passwd = String.Copy(iter.Password);
                connTasks.Add(iter.ConnectAsync(passwd));
            }
            // A background task waits at most 30000 ms for all connections, then closes the
            // loading window shown modally below. WaitAll throws AggregateException if any
            // connection faulted.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if(connTasks.Count> 0)
                    {
                        Task[] waitTasks = connTasks.ToArray();
                        Task.WaitAll(waitTasks, 30000);
                    }
                }
                catch (AggregateException)
                {
                    // A faulted connection is skipped by the password check below.
                }

                wnd.CloseDialog();
            });
            wnd.ShowDialog();

            // Only connections that completed are checked; ones still running or faulted are skipped.
            var passwdError = connTasks.FirstOrDefault(x => x.Status == TaskStatus.RanToCompletion && x.Result == lanlaLia.Interface.JsonRpcEnumConnectionCode.PasswordError);
            // Any password error ends the clone here and leaves the dialog open with the selection
            // intact.
            if (passwdError != null)
            {
                return;
            }

            // The imports are started and the dialog closes right away; their tasks stay in this
            // local list and are not awaited here.
            var tasks = new List<Task<lanlaLia.Model.OSDCloneResult>>();
            foreach (var iter in selDevice)
            {
                tasks.Add(iter.OSDImportAsync(_selData));
            }
            this.DialogResult = true;
        }

        private void ShowImportView()
        {
            // Runs on the export continuation's thread: the view model is read directly, while
            // control changes go through the synchronous Dispatcher.Invoke.
            var selData = _vm.OSDDataFileColle.FirstOrDefault(x => x.IsSelected);
            _selData = selData;
            this.Dispatcher.Invoke(() =>
            {
                updatcheckAll(this.DG_DestDeviceList);
                // Clearing the source grid's ItemsSource detaches it from the shared collection
                // before the export panel is hidden.
                DG_DeviceList.ItemsSource = null;
                GD_ExportContent.Visibility = System.Windows.Visibility.Collapsed;
                GD_ImportContent.Visibility = System.Windows.Visibility.Visible;
            });
            // Destination support is then rechecked against the exported image's model name and
            // system version.
            _vm.CheckAllDeviceSupportSilence(selData.ModelName, selData.SystemVersion);
        }
    }
}
