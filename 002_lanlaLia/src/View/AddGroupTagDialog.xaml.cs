/*
 * Creates or edits a group tag: a name, a memo and a set of devices chosen from DeviceColle.
 * Editing works on a clone so that cancelling leaves the caller's tag untouched; only Add copies
 * the name, memo and devices back onto the original. On load each device is wrapped in a
 * selectable item, the list of selected items is kept in step with the combo box and the tag
 * chips, and UpdateEnabled reruns after every change so Add stays disabled until the form is
 * complete.
 */
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace lanlaLia.View
{
    /// <summary>
    /// AddGroupTagDialog.xaml 的互動邏輯
    /// </summary>
    public partial class AddGroupTagDialog : Window
    {
        GroupTagVM _vm;
        GroupTagVM _oldVM;
        ObservableCollection<SelectDeviceItem> _deviceItemsSource;
        /// <summary>
        /// True when editing an existing tag; chooses whether Add writes into _oldVM or returns
        /// _vm.
        /// </summary>
        bool _isEdit;

        public AddGroupTagDialog()
        {
            InitializeComponent();
            _isEdit = false;
            _vm = new GroupTagVM();
            SelectedDeviceColle = new ObservableCollection<SelectDeviceItem>();
            this.DataContext = _vm;
        }

        public AddGroupTagDialog(GroupTagVM vm)
        {
            InitializeComponent();
            _isEdit = true;

            TXT_Title.Text = (string)Application.Current.FindResource("str_Properties");
            BTN_Add.Content = (string)Application.Current.FindResource("str_Save");
            _oldVM = vm;
            _vm = vm.Clone();

            SelectedDeviceColle = new ObservableCollection<SelectDeviceItem>();
            this.DataContext = _vm;
        }
               public GroupTagVM Result { get; set; }
        /// <summary>
        /// Must be assigned before the window loads, since the Loaded handler iterates it.
        /// </summary>
        public ObservableCollection<DeviceVM> DeviceColle { get; set; }
        public ObservableCollection<SelectDeviceItem> SelectedDeviceColle { get; set; }

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {
            _deviceItemsSource = new ObservableCollection<SelectDeviceItem>();

            foreach (DeviceVM device in DeviceColle)
            {
                SelectDeviceItem item = new SelectDeviceItem();
                item.Name = device.Name;
                item.OrigDevice = device;
                item.IsSelected = false;
                _deviceItemsSource.Add(item);

                // A device starts selected when it appears in the tag's current child devices,
                // compared with ==.
                DeviceVM device2 = _vm.ChildDeviceColle.FirstOrDefault(x => x == device);
                if (device2 != null)
                {
                    item.IsSelected = true;
                    SelectedDeviceColle.Add(item);
                }
            }

            CMB_DeviceList.ItemsSource = _deviceItemsSource;
            LB_SelectedDevice.ItemsSource = SelectedDeviceColle;

            UpdateEnabled();
        }

        private void On_Window_Deactivated(object sender, EventArgs e)
        {
            BTN_Close.Focus();
        }

        private void On_TagItem_CloseClicked(object sender, RoutedEventArgs e)
        {
            TagItem item = sender as TagItem;
            if (item == null)
                return;

            SelectDeviceItem vm = item.DataContext as SelectDeviceItem;
            if (vm == null)
                return;

            // Clears the flag as well as removing the chip, so a later combo-box change does not
            // add the device back.
            vm.IsSelected = false;
            SelectedDeviceColle.Remove(vm); 
            UpdateEnabled();
        }

        private void On_TXTBOX_GroupName_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateEnabled();
        } 

        private void CMB_DeviceList_SelectedItemChanged(object sender, RoutedEventArgs e)
        {
            // Rebuilds the selected list from scratch in combo-box order, so items whose flag is
            // cleared stay out and duplicates cannot build up.
            SelectedDeviceColle.Clear();

            foreach(var item in CMB_DeviceList.ItemsSource)
            {
                SelectDeviceItem item2 = item;
                if(item2.IsSelected == true)
                {
                    SelectedDeviceColle.Add(item2);
                }
            }

            UpdateEnabled();
        }

        private void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            Result = null;
            DialogResult = false;
        }

        private void On_BTN_Add_Click(object sender, RoutedEventArgs e)
        {
            // Devices are passed on as the original view models, not the selection wrappers.
            ObservableCollection<DeviceVM> deviceVMColle = new ObservableCollection<DeviceVM>();
            foreach(var item in SelectedDeviceColle)
            {
                deviceVMColle.Add(item.OrigDevice);
            }

            if(_isEdit)
            {
                // Result is the same object the caller passed in, updated in place.
                _oldVM.UpdateChildDeviceColle(deviceVMColle);
                _oldVM.Name = _vm.Name;
                _oldVM.Memo = _vm.Memo;
                Result = _oldVM;
            }
            else
            {
                _vm.UpdateChildDeviceColle(deviceVMColle);
                Result = _vm;
            }

            DialogResult = true;
        }

        void UpdateEnabled()
        {
            bool isname = false;
            // Only null and the empty string count as missing; a name of spaces still enables Add.
            if((_vm.Name != null) && (_vm.Name != ""))
            {
                isname = true;
            }

            bool isgroup = false;
            if(SelectedDeviceColle.Count == 0)
            {
                isgroup = false;
            }
            else
            {
                isgroup = true;
            }

            // Add is enabled only with a name and at least one selected device, e.g. name "A" with
            // zero devices leaves it disabled.
            if(isname && isgroup)
            {
                BTN_Add.IsEnabled = true;
            }
            else
            {
                BTN_Add.IsEnabled = false;
            }
        }
    }
}
