/*
 * Hosts the device monitoring panel: it binds the shared device, group and favourite collections
 * to a DataGrid and a tile view, forwards toolbar, dropdown and tile commands to the
 * DeviceViewDataContextVM, and keeps the select-all checkboxes and the property and remove buttons
 * in step with which devices are checked. It subscribes to three notification keys to write
 * console lines, handle schedule reloads and record device errors. Recorded errors go into the
 * first group's error collection, and those that qualify are batched for alert email. A one-shot
 * timer re-armed every second sends each batch once no new error has pushed the send time back for
 * 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;

namespace lanlaLia.View
{
    public partial class DeviceView : UserControl
    {
        private const string FileNameV3 = "SavedLoanV3.bin";
        private const string FileName = "SavedLoanV4.bin";
        private const string settingsFileName = "mcsSettings.xml";
        private const string ErrorsettingsFileName = "mcsSettings.Error.xml";
        private const string LangSettingsFileName = "mcsSettings.Lang.xml";
        private const string ErrorFileName = "Error.SavedLoanV4.bin";
        /// <summary>
        /// Quiet period: alert email waits until this long has passed since the latest batched
        /// error, as long as the flag allowing that push is set.
        /// </summary>
        private const int ErrorAlertEmailSendMilliseconds = 30000;
        /// <summary>
        /// Poll interval for the email timer, used both as the first due time and as the re-arm
        /// delay after each tick.
        /// </summary>
        private const int ErrorAlertEmailDueMilliseconds = 1000;

        private ConsoleLogVM _consoleLogVM;
        private Window _parentWnd;
        private DeviceViewDataContextVM _vm;
        private Timer _emailAlertTimer;
        /// <summary>
        /// Devices waiting for the next alert email. Reads and writes happen only under
        /// _lockErrorAlertObject, because DeviceError and the thread-pool timer callback both touch
        /// it.
        /// </summary>
        private List<DeviceVM> _errDeviceList;
        /// <summary>
        /// Earliest moment the pending batch may be sent. DeviceError moves it forward, and
        /// On_EmailAlert_Timeup compares it with the current time.
        /// </summary>
        private DateTime _emailAlertSendDateTime;
        private bool _isEnableUpdateEmailAlertSendDateTime;
        private object _lockErrorAlertObject;

        public DeviceView()
        {
            // The collections come from the global view model and are assigned before
            // InitializeComponent, so they already hold values when the XAML loads.
            _vm = GlobalControl.MainViewModel.DeviceViewDataContext;
            MonitorGridColumnFilterDataContext = _vm.MonitorGridColumnFilterDataContext;
            ProjectorList = _vm.ProjectorList;
            Groups = _vm.Groups;
            FavoriteCommandColle = _vm.FavoriteCommandColle;
            InitializeComponent();

            _consoleLogVM = new ConsoleLogVM();
            txtConsole.DataContext = _consoleLogVM;

            _lockErrorAlertObject = new object();
            // One-shot timer (period Infinite). On_EmailAlert_Timeup re-arms it at its own end, so
            // ticks never overlap.
            _emailAlertTimer = new Timer(On_EmailAlert_Timeup, null, ErrorAlertEmailDueMilliseconds, Timeout.Infinite);
            _emailAlertSendDateTime = DateTime.Now.AddMilliseconds(ErrorAlertEmailSendMilliseconds);
            _isEnableUpdateEmailAlertSendDateTime = true;
            _errDeviceList = new List<DeviceVM>();

            // Each key is routed to a handler on this view. The handlers swallow their own
            // exceptions, so a bad payload never reaches the publisher.
            NotificationCenter.Subscribe("ConsoleWriteKey", ConsoleWrite);
            NotificationCenter.Subscribe("ReloadSchedule", ReloadSchedule);
            NotificationCenter.Subscribe("DeviceError", DeviceError);

            // Broadcasts a recovered message when the app started in recovery mode, and a started
            // message otherwise.
            if (App.IsRunRecovery)
            {
                SingletonCmd.Instance.BroadcastMsg("Mivatix Management Suite recovered.");
            }
            else
            {
                SingletonCmd.Instance.BroadcastMsg("Mivatix Management Suite started.");
            }
        }

        public ObservableCollection<DeviceVM> ProjectorList { get; set; }

        public ViewableCollection<object> Groups { get; set; }

        public ObservableCollection<FavoriteCommandVM> FavoriteCommandColle { get; set; }

        public MonitorGridColumnFilterVM MonitorGridColumnFilterDataContext { get; set; }

        /// <summary>
        /// Bindings are done here, once the template exists, because the named parts are used. Both
        /// monitorGrid and LV_Monitor share the same ProjectorList, so checked state matches
        /// whichever view is visible.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _parentWnd = Window.GetWindow(this);
            monitorGrid_FilterView.DataContext = MonitorGridColumnFilterDataContext;
            monitorGrid.ItemsSource = ProjectorList;
            LV_Monitor.ItemsSource = ProjectorList;
            IC_FavoriteList.ItemsSource = FavoriteCommandColle;
            UpdateOperationButtonEnable();
        }

        private void On_Cmdtxt_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Enter reuses the Send button handler with null arguments, which is fine because that
            // handler reads neither argument.
            if (e.Key == Key.Return)
            {
                Btn_Send_Click(null, null);
            }
        }

        private void Btn_Send_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_SendCommand, null);
            _vm.SendInputCommand(cmdtxt.Text, CommandFromEnumerator.ClickEnum.Normal);
        }

        private void On_BTN_DeviceProperty_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Device_Properties, null);
            _vm.OpenDevicePropertyDialog();
        }

        private void On_BTN_DeviceSchedule_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Device_Schedule, null);
            _vm.OpenDeviceScheduleDialog();
        }

        private void On_BTN_DeviceRemove_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Device_Delete, null);
            _vm.RemoveDevice();
            // Removing devices changes the checked and total counts, so the select-all state and
            // button enablement are recomputed.
            updatcheckAll();
        }

        /// <summary>
        /// Shows the DataGrid (list) layout and disables its own button so the active mode cannot
        /// be re-selected.
        /// </summary>
        private void On_BTN_ListView_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_ListView, null);
            BTN_ListView.IsEnabled = false;
            BTN_GridView.IsEnabled = true;
            monitorGrid.Visibility = Visibility.Visible;
            LV_Monitor.Visibility = Visibility.Collapsed;
            SP_GridViewHead.Visibility = Visibility.Collapsed;
        }

        private void On_BTN_GridView_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_GridView, null);
            BTN_ListView.IsEnabled = true;
            BTN_GridView.IsEnabled = false;
            // Runs the column filter's cancel command before the DataGrid that owns the filter
            // view is collapsed.
            MonitorGridColumnFilterDataContext.CmdCancel.Execute(null);
            monitorGrid.Visibility = Visibility.Collapsed;
            LV_Monitor.Visibility = Visibility.Visible;
            SP_GridViewHead.Visibility = Visibility.Visible;
        }

        private void On_TxtConsole_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest console line visible after each text change.
            scrollConsole.ScrollToBottom();
        }

        private void On_BTN_ClearLog_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_ClearConsoleLog, null);
            _consoleLogVM.ClearLog();
        }

        private void On_MonitorGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridHelper.SwitchSorting(sender, e);
        }

        private void On_BTN_WebControl_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside a device item template, so the target device is its
            // DataContext. Senders without a DeviceVM are ignored.
            FrameworkElement element = sender as FrameworkElement;
            DeviceVM device = element?.DataContext as DeviceVM;
            if (device == null)
                return;

            Analytics.WriteEvent(AnalyticsEvents.DeviceView_Device_Web, null);
            _vm.OpenDeviceWebControl(device);
        }

        /// <summary>
        /// Applies the header checkbox state to every device. Clicking while it is indeterminate
        /// (null) clears all devices and forces the box to false, so the cycle never stays in the
        /// mixed state.
        /// </summary>
        private void chkSelectAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            List<DeviceVM> sourceList = new List<DeviceVM>();
            // Takes a snapshot so the loop runs over a fixed list even if setting IsChecked leads
            // to changes in ProjectorList.
            sourceList.AddRange(ProjectorList);

            Action<bool> setChecked = bSet => sourceList.ForEach(p => p.IsChecked = bSet);

            bool? state = checkBox.IsChecked;
            if (state == true)
            {
                setChecked(true);
                checkBox.IsChecked = true;
            }
            else if (state == false)
            {
                setChecked(false);
            }
            else
            {
                setChecked(false);
                checkBox.IsChecked = false;
            }
            UpdateOperationButtonEnable();
        }

        /// <summary>
        /// Derives a three-state select-all value from the devices. None checked or no devices
        /// gives false, all checked gives true, otherwise null; for example 3 of 5 checked gives
        /// the indeterminate state.
        /// </summary>
        private void updatcheckAll()
        {
            List<DeviceVM> devices = new List<DeviceVM>();
            // The header checkbox lives inside the DataGrid's generated column header presenter,
            // so it is found by walking the visual tree by name rather than through a field.
            DataGridColumnHeadersPresenter headersPresenter = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(monitorGrid, v => v.Name == "PART_ColumnHeadersPresenter");
            devices.AddRange(ProjectorList);

            if (headersPresenter != null)
            {
                CheckBox headerCheckBox = LayoutTreeHelper.GetVisualChild2<CheckBox>(headersPresenter, v => v.Name == "chkSelectAll");
                if (headerCheckBox != null)
                {
                    int checkedCount = devices.FindAll(p => p.IsChecked).Count();
                    int totalCount = devices.Count();
                    bool? state;
                    if (checkedCount == 0 || totalCount == 0)
                        state = false;
                    else if (checkedCount == totalCount)
                        state = true;
                    else
                        state = null;

                    // Both the grid-view select-all (CKB_SelectAll) and the DataGrid header
                    // checkbox receive the same state. If either lookup fails, neither is updated,
                    // though the buttons still are.
                    CKB_SelectAll.IsChecked = state;
                    headerCheckBox.IsChecked = state;
                }
            }
            UpdateOperationButtonEnable();
        }

        private void chkSelect_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null)
                return;
            DeviceVM device = checkBox.DataContext as DeviceVM;
            if (device != null)
            {
                // Writes the checkbox state back to the device in case the binding has not yet
                // done so, then recomputes the header state.
                device.IsChecked = true;
            }
            updatcheckAll();
        }

        private void chkSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null)
                return;
            DeviceVM device = checkBox.DataContext as DeviceVM;
            if (device != null)
            {
                device.IsChecked = false;
            }
            updatcheckAll();
        }

        /// <summary>
        /// Tag "0" sends power off and "1" sends power on to the checked devices. Any other tag
        /// does nothing, and a non-string Tag throws on the cast.
        /// </summary>
        private void On_BTN_DropDwon_Power_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || menuItem.Tag == null)
                return;

            switch ((string)menuItem.Tag)
            {
                case "0":
                    Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_PowerOFF, null);
                    _vm.SendPowerCommands(StateEnum.PowerStates.Off, CommandFromEnumerator.ClickEnum.DropDownMenu);
                    break;
                case "1":
                    Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_PowerON, null);
                    _vm.SendPowerCommands(StateEnum.PowerStates.On, CommandFromEnumerator.ClickEnum.DropDownMenu);
                    break;
            }
        }

        private void On_BTN_DropDown_WOL_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_WOL, null);
            _vm.SendWOL(CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        private void On_BTN_DropDwon_InputSource_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || menuItem.Tag == null)
                return;

            // The menu Header is the display name and the Tag is the numeric code string set in
            // On_InputSourceMenuItem_Initialized. Both are passed, and the name is also logged as
            // event data.
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("Data", menuItem.Header.ToString());
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_InputSource, data);
            _vm.SendSwitchInputSourceCommands(menuItem.Header.ToString(), (string)menuItem.Tag, CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        private void On_BTN_DropDown_AVMute_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || menuItem.Tag == null)
                return;

            // Same Tag convention as the power menu: "0" turns AV mute off and "1" turns it on.
            switch ((string)menuItem.Tag)
            {
                case "0":
                    Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_AVMuteOFF, null);
                    _vm.SendMuteCommands(StateEnum.MuteStates.AVmuteOff, CommandFromEnumerator.ClickEnum.DropDownMenu);
                    break;
                case "1":
                    Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_AVMuteON, null);
                    _vm.SendMuteCommands(StateEnum.MuteStates.AVmuteOn, CommandFromEnumerator.ClickEnum.DropDownMenu);
                    break;
            }
        }

        private void On_BTN_DropDown_Mute_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null || menuItem.Tag == null)
                return;

            // Audio-only mute: "0" sends AmuteOff and "1" sends AmuteOn.
            switch ((string)menuItem.Tag)
            {
                case "0":
                    Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_MuteOFF, null);
                    _vm.SendMuteCommands(StateEnum.MuteStates.AmuteOff, CommandFromEnumerator.ClickEnum.DropDownMenu);
                    break;
                case "1":
                    Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_MuteON, null);
                    _vm.SendMuteCommands(StateEnum.MuteStates.AmuteOn, CommandFromEnumerator.ClickEnum.DropDownMenu);
                    break;
            }
        }

        private void On_BTN_DropDown_BroadcastSend_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_BroadcastSend, null);
            _vm.SendBroadcastMessageCommand(CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        private void On_BTN_DropDown_BroadcastClear_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_DropDown_BroadcastStop, null);
            _vm.ClearBroadcastMessageCommand(CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        private void On_BTN_Favorite_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_OpenFavorite, null);
            _vm.ShowFavoriteSelectDialog();
        }

        /// <summary>
        /// Handles commands raised from a single tile and sends them only to that device, unlike
        /// the dropdowns that act on all checked devices. Commands not listed here are ignored.
        /// </summary>
        private void On_GridViewItem_ControlButtonClicked(GridViewItem sender, DeviceVM device, CommandFromEnumerator.CommandEnum cmd, string parameter)
        {
            if (device == null)
                return;

            switch (cmd)
            {
                case CommandFromEnumerator.CommandEnum.PowerON:
                    _vm.SendPowerCommands(device, StateEnum.PowerStates.On, CommandFromEnumerator.ClickEnum.GridItem);
                    break;
                case CommandFromEnumerator.CommandEnum.PowerOFF:
                    _vm.SendPowerCommands(device, StateEnum.PowerStates.Off, CommandFromEnumerator.ClickEnum.GridItem);
                    break;
                case CommandFromEnumerator.CommandEnum.InputSource:
                    // For InputSource the parameter is expected as "name,code". A parameter
                    // without a comma throws on sourceParts[1], and a null parameter throws on
                    // Split.
                    string[] sourceParts = parameter.Split(',');
                    _vm.SendSwitchInputSourceCommands(device, sourceParts[0], sourceParts[1], CommandFromEnumerator.ClickEnum.GridItem);
                    break;
                case CommandFromEnumerator.CommandEnum.AVMuteON:
                    _vm.SendMuteCommands(device, StateEnum.MuteStates.AVmuteOn, CommandFromEnumerator.ClickEnum.GridItem);
                    break;
                case CommandFromEnumerator.CommandEnum.AVMuteOFF:
                    _vm.SendMuteCommands(device, StateEnum.MuteStates.AVmuteOff, CommandFromEnumerator.ClickEnum.GridItem);
                    break;
            }
        }

        private void On_InputSourceMenuItem_Initialized(object sender, EventArgs e)
        {
            MenuItem parentItem = sender as MenuItem;
            if (parentItem == null)
                return;

            // Replaces any items declared in XAML with one item per input source, so the menu
            // always matches the enumerator's header list.
            parentItem.Items.Clear();
            List<InputSourceEnum> sources = InputSourceEnumerator.CreateInputSourceHeaderList();
            foreach (InputSourceEnum source in sources)
            {
                MenuItem item = new MenuItem();
                item.Header = InputSourceEnumerator.GetString(source);
                // The Tag holds the source's write number as a string. The click handler passes it
                // on as the command code.
                item.Tag = InputSourceEnumerator.ConvertWriteNumber(source).ToString();
                item.Click += On_BTN_DropDwon_InputSource_Clicked;
                parentItem.Items.Add(item);
            }
        }

        private void On_BTN_CustomCommandItem_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;
            // The template binds Tag to the ancestor ContextMenu, so closing it hides the dropdown
            // after an item is chosen.
            ContextMenu menu = button.Tag as ContextMenu;
            if (menu == null)
                return;
            menu.IsOpen = false;
        }

        /// <summary>
        /// Notification handler. A null message throws on ToString and the exception is swallowed,
        /// so nothing is logged.
        /// </summary>
        private void ConsoleWrite(object message)
        {
            try
            {
                UpdateLog(message.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Waits two seconds on a thread-pool task and then writes a console line. The try covers
        /// only starting the task, not the delay.
        /// </summary>
        private void ReloadSchedule(object message)
        {
            try
            {
                Task.Run(async () =>
                {
                    await Task.Delay(2000);
                    Console.WriteLine("ReloadSchedule");
                });
            }
            catch
            {
            }
        }

        /// <summary>
        /// Suppresses repeats of a network error. It returns true when the collection already has
        /// an entry with the same IP and the same status image whose CheckedTime is less than 10
        /// minutes earlier; for example, the same disconnect logged 4 minutes ago is skipped. An
        /// empty status image is never treated as a repeat.
        /// </summary>
        private bool IsSkipDisconnectError(ObservableCollection<ErrorProjector> errColle, ErrorProjector device)
        {
            if (device.StatusImage == "")
                return false;

            // The difference is not bounded below, so entries with a later CheckedTime than the
            // new error also count as recent.
            List<ErrorProjector> recentErrors = errColle.Where(x => device.IpAddress == x.IpAddress
                && device.StatusImage == x.StatusImage
                && device.CheckedTime - x.CheckedTime < TimeSpan.FromMinutes(10)).ToList();
            return recentErrors.Count > 0;
        }

        private void SendAlertEmail(List<DeviceVM> deviceList)
        {
            try
            {
                EmailCtrl emailCtrl = new EmailCtrl();
                List<DeviceVM> disconnectList = new List<DeviceVM>();
                List<DeviceVM> lampErrorList = new List<DeviceVM>();
                List<DeviceVM> fanErrorList = new List<DeviceVM>();
                List<DeviceVM> tempErrorList = new List<DeviceVM>();

                // Each device lands in at most one list, chosen by priority: network, then lamp,
                // then fan, then temperature. A device with both a lamp and a fan error is
                // reported only as a lamp error.
                foreach (DeviceVM device in deviceList)
                {
                    if (device.NetworkErrorImage != "")
                        disconnectList.Add(device);
                    else if (device.LampErrorImage != "")
                        lampErrorList.Add(device);
                    else if (device.FanErrorImage != "")
                        fanErrorList.Add(device);
                    else if (device.TempErrorImage != "")
                        tempErrorList.Add(device);
                }

                // Up to four separate emails are sent, one per non-empty category, each with
                // freshly read email settings. Any exception ends the whole method silently, so
                // later categories are not sent.
                if (disconnectList.Count > 0)
                    emailCtrl.SendMailWithRetry(SettingsManager.Instance.GetEmailSettings(), emailCtrl.CreateDisconnectMessage(disconnectList));
                if (lampErrorList.Count > 0)
                    emailCtrl.SendMailWithRetry(SettingsManager.Instance.GetEmailSettings(), emailCtrl.CreateLampErrorMessage(lampErrorList));
                if (fanErrorList.Count > 0)
                    emailCtrl.SendMailWithRetry(SettingsManager.Instance.GetEmailSettings(), emailCtrl.CreateFanErrorMessage(fanErrorList));
                if (tempErrorList.Count > 0)
                    emailCtrl.SendMailWithRetry(SettingsManager.Instance.GetEmailSettings(), emailCtrl.CreateTempratureErrorMessage(tempErrorList));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Records a device error and queues it for email. A message that is not a DeviceVM leads
        /// to a NullReferenceException on the first property read, which the outer catch swallows.
        /// </summary>
        private void DeviceError(object message)
        {
            try
            {
                DeviceVM device = message as DeviceVM;
                ErrorProjector error = new ErrorProjector
                {
                    IpAddress = device.IpAddress,
                    Name = device.Name,
                    GroupName = device.GroupTagsText,
                    CheckedTime = DateTime.Now,
                    Lamp1Runtime = device.Lamp1Runtime,
                    Lamp2Runtime = device.Lamp2Runtime,
                    Temperature = device.Temperature,
                    InputSource = device.InputSource,
                    Memo = device.Memo,
                    StatusImage = device.NetworkErrorImage,
                    LampErrorImage = device.LampErrorImage,
                    FanErrorImage = device.FanErrorImage,
                    TempErrorImage = device.TempErrorImage
                };

                // The error log is kept on the first group's GroupVM. A first group of another
                // type makes this null, and the exception is swallowed.
                ObservableCollection<ErrorProjector> errColle = (Groups[0] as GroupVM).ErrorColle;
                // Duplicate network errors are dropped before the empty check. Entries with no
                // error image of any kind are also dropped, so neither reaches the log or the
                // email batch.
                if (IsSkipDisconnectError(errColle, error))
                    return;
                if (error.StatusImage == "" && error.LampErrorImage == "" && error.FanErrorImage == "" && error.TempErrorImage == "")
                    return;

                errColle.Add(error);

                // Errors are logged even when email is not configured, but they are batched only
                // when email setup is complete.
                if (!GlobalControl.MainViewModel.SettinsViewDataContext.EmailSetting.IsSetuped)
                    return;

                lock (_lockErrorAlertObject)
                {
                    _errDeviceList.Add(device);
                    // Pushes the send time 30 seconds past this error, so a burst of errors goes
                    // out as one batch after things go quiet; errors at 0 s and 10 s are sent at
                    // roughly 40 s.
                    if (_isEnableUpdateEmailAlertSendDateTime)
                    {
                        _emailAlertSendDateTime = DateTime.Now.AddMilliseconds(ErrorAlertEmailSendMilliseconds);
                    }
                }
            }
            catch
            {
            }
        }

        private void UpdateLog(string log)
        {
            _consoleLogVM.UpdateLog(log);
        }

        private void UpdateOperationButtonEnable()
        {
            // The property dialog works on exactly one checked device. Removal needs at least one.
            int checkedCount = _vm.GetCheckDeviceColletion().Count;
            BTN_DeviceProperty.IsEnabled = checkedCount == 1;
            BTN_DeviceRemove.IsEnabled = checkedCount > 0;
        }

        private void On_BTN_FavorScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            // Scrolls the favourite strip 20 device-independent units per click.
            // ScrollToHorizontalOffset clamps the result to the valid range.
            SV_FavorList.ScrollToHorizontalOffset(SV_FavorList.HorizontalOffset - 20);
        }

        private void On_BTN_FavorScrollRight_Click(object sender, RoutedEventArgs e)
        {
            SV_FavorList.ScrollToHorizontalOffset(SV_FavorList.HorizontalOffset + 20);
        }

        private void On_SV_MapHeader_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // With a visible scrollbar, each arrow is enabled unless the strip is already at that
            // end. Without one, both arrows are disabled.
            if (SV_FavorList.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                BTN_FavorScrollLeft.IsEnabled = SV_FavorList.HorizontalOffset != 0;
                BTN_FavorScrollRight.IsEnabled = SV_FavorList.HorizontalOffset != SV_FavorList.ScrollableWidth;
            }
            else
            {
                BTN_FavorScrollRight.IsEnabled = false;
                BTN_FavorScrollLeft.IsEnabled = false;
            }
        }

        private void On_BTN_LensSettings_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.DeviceView_LensSetting, null);
            // The lens dialog gets every device, with the currently checked ones pre-ticked.
            // Matching uses reference equality between OrigDevice and the checked device.
            List<DeviceVM> devices = new List<DeviceVM>(_vm.ProjectorList);
            LensSettingControlVM lensSettingVM = new LensSettingControlVM(devices);

            foreach (DeviceVM device in _vm.GetCheckDeviceColletion())
            {
                LensSettingDeviceVM lensDevice = lensSettingVM.DeviceColle.FirstOrDefault(x => x.OrigDevice == device);
                if (lensDevice != null)
                {
                    lensDevice.IsCheckedInit = true;
                }
            }

            _vm.ParentVM.ShowLensSettingDialog(lensSettingVM);
        }

        /// <summary>
        /// Runs on a thread-pool thread about once a second. When the send time has passed and
        /// errors are waiting, it copies and clears the batch under the lock, then sends the copy
        /// on another task so SMTP work does not hold the lock.
        /// </summary>
        private void On_EmailAlert_Timeup(object state)
        {
            lock (_lockErrorAlertObject)
            {
                if (_emailAlertSendDateTime < DateTime.Now)
                {
                    _isEnableUpdateEmailAlertSendDateTime = true;
                    if (_errDeviceList.Count > 0)
                    {
                        List<DeviceVM> alertDeviceList = new List<DeviceVM>(_errDeviceList);
                        _errDeviceList.Clear();
                        Task.Run(() => SendAlertEmail(alertDeviceList));
                    }
                }
            }
            // Re-arms the one-shot timer after the lock is released. This keeps the one-second
            // polling going even when nothing was sent.
            _emailAlertTimer.Change(ErrorAlertEmailDueMilliseconds, Timeout.Infinite);
        }
    }
}
