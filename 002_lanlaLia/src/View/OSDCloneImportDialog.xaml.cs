/*
 * Runs a two-step wizard for importing OSD data onto devices: pick one data file, then pick target
 * devices. The constructor clears every file's selection and binds the file grid. Next stores the
 * chosen file in a field and swaps to the device panel. Apply connects to the chosen devices
 * behind a modal loading window, stops if any connection reports a wrong password or any device
 * has no JSON-RPC password, and otherwise starts an import to each device with the stored file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using lanlaLia.Model;
using lanlaLia.UIClass;
using lanlaLia.View;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    /// <summary>
    /// OSDCloneImportDialog.xaml 的互動邏輯
    /// </summary>
    public partial class OSDCloneImportDialog : Window
    {
        /// <summary>
        /// View-Model
        /// </summary>
        OSDCloneControlVM _vm = default(OSDCloneControlVM);

        /// <summary>
        /// Set by the Next step; the Apply step imports this file, so Apply must only run after
        /// Next has stored a selection.
        /// </summary>
        OSDDataVM _selData;

        public OSDCloneImportDialog(OSDCloneControlVM vm)
        {
            InitializeComponent();
            _vm = vm;

            foreach (var item in _vm.OSDDataFileColle)
            {
                // Clears any earlier selection so the dialog always opens with no data file
                // chosen.
                item.IsSelected = false;
            }

            // Refreshes the view-model's selection state after the reset so bound controls match
            // it.
            _vm.UpdateDeviceSelectedStatus();
            _vm.UpdateDataFileSelectedStatus();

            this.DataContext = _vm;

            // The grid shows the view-model's own collection, so selection changes made here reach
            // the view-model directly.
            DG_Files.ItemsSource = _vm.OSDDataFileColle;
        }

        /// <summary>
        /// 視窗完成載入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            /// 設定視窗位置
            ScreenHelper.SetWindowPositionOffset(this, 20, 20);
        }

        /// <summary>
        /// 選取全部 checkbox clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            /// Get sender
            CheckBox cb = sender as CheckBox;

            // Checked selects only devices whose IsSupport is set. Unchecked clears every device.
            // A null (indeterminate) state is treated like unchecked and forced back to false.
            switch (cb.IsChecked)
            {
                case true:
                    _vm.SelectDeviceColle.ToList().ForEach(p => { if (p.IsSupport) p.IsSelected = true; });
                    cb.IsChecked = true;
                    break;

                case false:
                    _vm.SelectDeviceColle.ToList().ForEach(p => p.IsSelected = false);
                    break;

                default:
                    _vm.SelectDeviceColle.ToList().ForEach(p => p.IsSelected = false);
                    cb.IsChecked = false;
                    break;
            }

            _vm.UpdateDeviceSelectedStatus();
        }

        /// <summary>
        /// Update up datagrid's checkAll button
        /// </summary>
        private void updatcheckAll()
        {
            // The select-all checkbox sits in the grid's column header template, so it is found by
            // walking the visual tree by name; if either part is not found, nothing changes.
            DataGridColumnHeadersPresenter _columnHeadersPresenter = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_DeviceList, v => v.Name == "PART_ColumnHeadersPresenter");
            if (_columnHeadersPresenter != null)
            {
                CheckBox _checkBox = LayoutTreeHelper.GetVisualChild2<CheckBox>(_columnHeadersPresenter, v => v.Name == "chkSelectAll");
                if (_checkBox != null)
                {
                    int _checkedCount = _vm.SelectDeviceColle.ToList().FindAll(p => p.IsSelected).Count();
                    int _devCount = _vm.SelectDeviceColle.ToList().Count();

                    // For example, with 3 devices: 0 selected gives unchecked, 3 gives checked,
                    // and 2 gives the indeterminate (null) state.
                    if (_checkedCount == 0 || _devCount == 0)
                        _checkBox.IsChecked = false;
                    else if (_checkedCount == _devCount)
                        _checkBox.IsChecked = true;
                    else
                        _checkBox.IsChecked = null;

                    _vm.UpdateDeviceSelectedStatus();
                }
            }
        }

        /// <summary>
        /// 勾選某一列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            // Each row's DataContext is the device it shows, so the row's device is updated before
            // the header state is recalculated.
            CheckBox cb = sender as CheckBox;
            if (cb == null) return;

            if (cb.DataContext is OSDCloneDeviceVM)
                (cb.DataContext as OSDCloneDeviceVM).IsSelected = true;

            updatcheckAll();
        }

        /// <summary>
        /// 取消勾選某一列
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb == null) return;

            if (cb.DataContext is OSDCloneDeviceVM)
                (cb.DataContext as OSDCloneDeviceVM).IsSelected = false;

            updatcheckAll();
        }

        /// <summary>
        /// 按下 cancel button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// 按下 next button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_BTN_Next_Click(object sender, RoutedEventArgs e)
        {
            /// 找出選取的 data
            OSDDataVM _selData = _vm.OSDDataFileColle.FirstOrDefault(x => x.IsSelected);
            // With no file chosen, the dialog stays on the file step and only refreshes the
            // selection state.
            if (_selData == null)
            {
                _vm.UpdateDataFileSelectedStatus();
                return;
            }

            // Shows the chosen file as "file name | alias device IP" on the device step.
            TXT_SelectFileName.Text = _selData.FileName + " | " + _selData.AliasName + " " + _selData.DeviceName + " " + _selData.IP;
            this._selData = _selData;

            GD_SelectFile.Visibility = Visibility.Collapsed;
            GD_SelectDevice.Visibility = Visibility.Visible;

            // The device grid is bound only here, so the device list is filled only after a file
            // has been chosen.
            DG_DeviceList.ItemsSource = _vm.SelectDeviceColle;

            // Called after the device grid is bound, with the chosen file's model name and system
            // version.
            _vm.CheckAllDeviceSupport(_selData.ModelName, _selData.SystemVersion);
        }

        /// <summary>
        /// 按下 Apply button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_BTN_SelectDevice_Next_Click(object sender, RoutedEventArgs e)
        {
            // Only devices that are both selected and supported are connected to and imported.
            List<OSDCloneDeviceVM> _devColle = _vm.SelectDeviceColle
                .Where(x => x.IsSelected && x.IsSupport).ToList();

            List<Task<Interface.JsonRpcEnumConnectionCode>> connTasks =
                new List<Task<Interface.JsonRpcEnumConnectionCode>>();

            foreach (var hall in _devColle)
            {
                // Each device gets its own copy of its stored password.
                string pw = string.Copy(hall.Password);
                connTasks.Add(hall.ConnectAsync(pw));
            }

            LoadingWindow wnd = new LoadingWindow(30000);
            wnd.Owner = this;

            // The wait runs off the UI thread, so the modal loading window below can show while
            // connections proceed. Task.WaitAll returns after all tasks finish or after 30000 ms,
            // whichever comes first, and then the window is closed.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (connTasks.Count > 0)
                    {
                        Task[] tasks = connTasks.ToArray();
                        Task.WaitAll(tasks, 30000);
                    }
                }
                catch (AggregateException)
                {
                    // A faulted connection is skipped by the password check below.
                }

                wnd.CloseDialog();
            });

            // Blocks here until the background wait closes the loading window.
            wnd.ShowDialog();

            // Only connections that completed are checked; ones still running or faulted are skipped.
            var task = connTasks.FirstOrDefault(x => x.Status == TaskStatus.RanToCompletion && x.Result == Interface.JsonRpcEnumConnectionCode.PasswordError);
            // 如果任何一台有輸入錯誤密碼就不動作
            if (task != null)
                return;

            // 如果任何一台pw為空就不動作 (基本上不是相同機型就是set pw空)
            if (_devColle.FirstOrDefault(x => x.OrigDevice.IsJsonRpcNoPassword) != null)
                return;

            // Imports start only after both checks pass; any return before this point leaves the
            // dialog open.
            List<Task<OSDCloneResult>> osdTaskColle = new List<Task<OSDCloneResult>>();

            foreach (var hall in _devColle)
            {
                // Every device receives the file stored by the Next step.
                osdTaskColle.Add(hall.OSDImportAsync(_selData));
            }

            // Setting DialogResult closes the dialog without waiting for the imports to finish.
            this.DialogResult = true;
        }

        /// <summary>
        /// select raido button click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void On_SelectRaidoButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the view-model's file selection state in step with the radio buttons.
            _vm.UpdateDataFileSelectedStatus();
        }

        private void On_DG_Files_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridHelper.SwitchSorting(sender, e);
        }
    }
}
