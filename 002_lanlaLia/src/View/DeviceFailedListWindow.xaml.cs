/*
 * Shows devices that failed an earlier step and lets the user remove entries or retry them. The
 * constructor copies the given list into an observable collection bound to the grid, so deletions
 * change only this window's copy. A retry runs the PJLink check for each device on a background
 * task while a modal loading dialog blocks the window, and the task closes that dialog when it
 * finishes. Only when no retried device fails are all of them added to ResultList, IsOKCancle set
 * to true and the window closed.
 */
using static lanlaLia.Interface.CommandFromEnumerator;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace lanlaLia.View
{
    /// <summary>
    /// DeviceFailedListWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DeviceFailedListWindow : Window
    {
        /// <summary>
        /// The grid's source; the delete handler edits it and a retry takes a snapshot of it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<DeviceVM> _failedColle;
        public DeviceFailedListWindow(List<DeviceVM> failedList)
        {
            InitializeComponent();
            ResultList = new List<DeviceVM>();
            this._failedColle = new System.Collections.ObjectModel.ObservableCollection<DeviceVM>();
            foreach (var d in failedList)
            {
                this._failedColle.Add(d);
            }
            this.DG_FailedList.ItemsSource = this._failedColle;

        }
        public bool IsOKCancle { get; set; }
        /// <summary>
        /// Filled only by a retry with no errors, and then with every retried device, including
        /// ones that skip the PJLink check.
        /// </summary>
        public List<DeviceVM> ResultList { get; set; }

        private void On_Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void On_BTN_Delete_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                // The button's Tag carries its row's device; a Tag of any other type gives null,
                // and nothing is removed.
                DeviceVM device = ((ImageButton)sender).Tag as DeviceVM;
                if (device != null)
                {
                    this._failedColle.Remove(device);
                }
                // Example: deleting the only remaining row leaves 0 items, so Try Again is
                // disabled and stays disabled.
                if (this._failedColle.Count == 0)
                {
                    this.BTN_TryAgain.IsEnabled = false;
                }
            }
        }

        private void On_BTN_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;

            this.Close();

            this.Cursor = Cursors.Arrow;
            this.IsOKCancle = false;
        }

        private void On_BTN_TryAgain_Click(object sender, RoutedEventArgs e)
        {
            this.BTN_TryAgain.IsEnabled = false;
            this.Cursor = Cursors.Wait;
            bool hasError = false;

            // The background task iterates this plain copy rather than the grid-bound collection.
            var tryList = this._failedColle.ToList();
            LoadingWindow waitDlg = new LoadingWindow(30000);
            waitDlg.Owner = this;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                foreach (var device in tryList)
                {
                    if (device.IsUsePJLink)
                    {
                        device.BeginGetPJLinkSearchInformation();
                        // Waits at most 5000 ms per device; if IsPJLinkConnected is still null
                        // after that, the == true test fails and the device counts as an error.
                        SpinWait.SpinUntil(() => device.IsPJLinkConnected.HasValue, 5000);
                        if (device.IsPJLinkConnected == true
                        && device.IsPJLinkPasswordError == false)
                        {
                            // Reached only for a connected device whose password was accepted: the
                            // plain password is encrypted into PJLinkEncryptPassword.
                            device.PJLinkEncryptPassword = DataProtectionHelper.EncryptData(device.PJLinkPassword);
                            device.ClearPJLinkSearchConnection();
                        }
                        else
                        {
                            hasError = true;
                        }
                    }
                }
                waitDlg.CloseDialog();
            });
            // ShowDialog blocks until the task calls CloseDialog, so hasError is complete when it
            // is read below.
            waitDlg.ShowDialog();

            this.BTN_TryAgain.IsEnabled = true;
            this.Cursor = Cursors.Arrow;
            // A single failing device keeps the window open and leaves ResultList unchanged; the
            // button is re-enabled so the user can remove that device and retry.
            if (hasError == false)
            {
                this.ResultList.AddRange(tryList);
                this.IsOKCancle = true;
                this.Close();
            }
        }

        private List<DeviceVM> GetCheckedDevices()
        {
            List<DeviceVM> result = new List<DeviceVM>();
            foreach (var d in this._failedColle)
            {
                if (d.IsChecked)
                {
                    result.Add(d);
                }
            }
            return result;
        }
    }
}
