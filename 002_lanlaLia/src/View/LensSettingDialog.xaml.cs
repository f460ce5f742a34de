/*
 * A window for lens settings over a list of devices, bound to a LensSettingControlVM that it
 * either builds from the device list or receives ready-made. Mapped keys press and release entries
 * in the view model's hotkey table. On load, a modal loading window stays up while device
 * monitoring is stopped and support is checked on a worker thread. The view model is disposed when
 * this window closes.
 */
using lanlaLia.Model;
using lanlaLia.UIClass;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;

using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanlaLia.View
{
    /// <summary>
    /// LensSettingDialog.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class LensSettingDialog : Window
    {
        LensSettingControlVM _vm;
        public LensSettingDialog(List<DeviceVM> deviceList)
        {
            InitializeComponent();
            // Both constructors hand ownership of the view model to this window, which disposes it
            // in On_Window_Closed.
            _vm = new LensSettingControlVM(deviceList);
            this.DataContext = _vm;

        }
        public LensSettingDialog(LensSettingControlVM vm)
        {
            InitializeComponent();
            _vm = vm;
            this.DataContext = _vm;
        }

        #region Preview 키 다운, 업

        private void On_Preview_KeyDown(object sender, KeyEventArgs e)
        {
            // Hotkeys trigger only while the control panel is enabled. KeyDown repeats while a key
            // is held, so the send command runs again with each repeat.
            if (_vm.IsControlPanelEnabled == true)
            {
                if (_vm.HotkeyActionTable.ContainsKey(e.Key))
                {
                    var item = _vm.HotkeyActionTable[e.Key];
                    item.IsSetPressed = true;
                    item.CmdSettingSend.Execute(null);
                }
            }
        }

        private void On_Preview_KeyUp(object sender, KeyEventArgs e)
        {
            // Release is not gated on IsControlPanelEnabled, so a pressed state is still cleared
            // if the panel was disabled during the press.
            if (_vm.HotkeyActionTable.ContainsKey(e.Key))
            {
                var item = _vm.HotkeyActionTable[e.Key];
                item.IsSetPressed = false;
            }
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LoadingWindow dlg = new LoadingWindow(30000);
            dlg.Owner = this;
            
            // The worker closes the loading window when done. ShowDialog blocks this handler until
            // then, keeping the dialog unusable during the device checks.
            Task.Run(() =>
            {
                // Monitoring on all devices is stopped before their support is checked.
                _vm.StopAllDeviceMonitor();
                _vm.CheckAllDeviceSupport();

                dlg.CloseDialog();
            });
            dlg.ShowDialog();
        }

        private void On_DeviceList_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridHelper.SwitchSorting(sender, e);
        }

        private void On_Window_Closed(object sender, EventArgs e)
        {
            _vm.Dispose();
        }
    }
}
