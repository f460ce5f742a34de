/*
 * Drives the group view: its data collections come from the shared group view model, which
 * OnApplyTemplate binds to the device grid, favorites strip and column filter. Button and menu
 * handlers record an analytics event, then forward the request to the view model, with drop-down
 * menus encoding their choice in each item's string Tag. Group row check boxes and the grid header
 * check box are kept in step, and a flag stops per-row refreshes while a header click updates
 * every tag. Console messages arrive through a notification subscription, and only those naming
 * this view reach the auto-scrolling log.
 */
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.UIClass;
using lanlaLia.View.Component;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace lanlaLia.View
{
    /// <summary>
    /// GroupView.xaml 的互動邏輯
    /// </summary>
    public partial class GroupView : UserControl
    {
        const string FileNameV3 = "SavedLoanV3.bin";
        const string FileName = "SavedLoanV4.bin";
        const string settingsFileName = "mcsSettings.xml";
        const string ErrorsettingsFileName = "mcsSettings.Error.xml";
        const string LangSettingsFileName = "mcsSettings.Lang.xml";
        const string ErrorFileName = "Error.SavedLoanV4.bin";

        /// <summary>
        /// Log model owned by this view; it is bound to txtConsole, filled by UpdateLog and emptied
        /// by the Clear Log button.
        /// </summary>
        private ConsoleLogVM _consoleLogVM;
        private Window _parentWnd;

        /// <summary>
        /// These properties are assigned from the view model in OnApplyTemplate, so they stay null
        /// until the template has been applied.
        /// </summary>
        public ObservableCollection<DeviceVM> ProjectorList { get; set; }

        public ViewableCollection<object> Groups { get; set; }
        public ObservableCollection<FavoriteCommandVM> FavoriteCommandColle { get; set; }
        public MonitorGridColumnFilterVM MonitorGridColumnFilterDataContext { get; set; }

        private GroupViewDataContextVM _vm;
        public GroupView()
        {
            // The view model is taken from the global main view model, so the group data is shared
            // rather than created per view; its tag-count event drives the header and button
            // refresh.
            _vm = GlobalControl.MainViewModel.GroupViewDataContext;
            _vm.GroupTagCollectionCountChanged += On_GroupTagCollectionCountChanged;
            InitializeComponent();
            // Created after InitializeComponent because txtConsole only exists once the XAML has
            // been loaded.
            _consoleLogVM = new ConsoleLogVM();
            txtConsole.DataContext = _consoleLogVM;
        }

        public override void OnApplyTemplate()
        {
            // Wiring is done here, once the template exists, so the named grid, list and filter
            // elements can receive their sources and contexts.
            base.OnApplyTemplate();

            _parentWnd = Window.GetWindow(this);

            MonitorGridColumnFilterDataContext = _vm.MonitorGridColumnFilterDataContext;

            ProjectorList = _vm.ProjectorList;
            Groups = _vm.Groups;
            FavoriteCommandColle = _vm.FavoriteCommandColle;
            monitorGrid_FilterView.DataContext = MonitorGridColumnFilterDataContext;
            DG_Groups.ItemsSource = _vm.GroupDeviceColle;
            IC_FavoriteList.ItemsSource = FavoriteCommandColle;
            // Sets the Properties and Delete buttons from the current checked group count before
            // any user interaction.
            UpdateOperationButtonEnable();

            // Messages published under ConsoleWriteKey are routed to ConsoleWrite, which filters
            // them for this view.
            NotificationCenter.Subscribe("ConsoleWriteKey", ConsoleWrite);
        }

        //CustomCommand TextBox Enter Key Event
        private void On_Cmdtxt_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Enter in the command box sends exactly like the Send button; passing null is fine
            // because Btn_Send_Click ignores both arguments.
            if (e.Key == Key.Return)
            {
                Btn_Send_Click(null, null);
            }
        }

        private void Btn_Send_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.GroupView_SendCommand);
            // Sends the raw text of the command box with the Normal click origin, whereas the
            // drop-down menu handlers pass DropDownMenu.
            _vm.SendInputCommand(cmdtxt.Text, CommandFromEnumerator.ClickEnum.Normal);
        }

        private void On_BTN_GroupTagProperty_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.GroupView_Group_Properties);
            _vm.OpenGroupTagPropertyDialog();
        }

        private void On_BTN_GroupTagRemove_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.GroupView_Group_Delete);
            _vm.DeleteGroup();
        }

        private void On_TxtConsole_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the newest log line in view whenever the console text changes.
            scrollConsole.ScrollToBottom();
        }

        private void On_BTN_ClearLog_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.GroupView_ClearConsoleLog);
            _consoleLogVM.ClearLog();
        }


        private void On_MonitorGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            DataGridHelper.SwitchSorting(sender, e);
        }

        private void WebControl_Click(object sender, RoutedEventArgs e)
        {
            // Resolves the selected grid row to its underlying device; no selection, a row that is
            // not a GroupDeviceVM, or a missing OrigDevice ends the handler.
            DeviceVM vm = (DG_Groups.SelectedItem as GroupDeviceVM)?.OrigDevice;
            if (vm == null)
                return;

            if (vm.Status != 5)
                System.Diagnostics.Process.Start("http://" + vm.IpAddress);
            else
            {
                String title = (String)System.Windows.Application.Current.FindResource("str_ErrorNotConnected");
                MessageDialog.Show(title, "");
            }
        }

        /// <summary>
        /// True while a header check box click is applying its state to every group tag; row check
        /// handlers and count-change events skip their own header and button refresh during that
        /// time.
        /// </summary>
        private bool _isDataGridHeaderCheckBoxUpdating = false;
        private void On_CKB_DataGridHeader_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb == null)
                return;

            _isDataGridHeaderCheckBoxUpdating = true;
            // After the click the box can be null (indeterminate); that case clears all tags and
            // is forced back to false, so a header click always ends fully checked or fully
            // unchecked.
            switch (cb.IsChecked)
            {
                case null:
                    {
                        SetAllCheckState(false);
                        cb.IsChecked = false;
                    }
                    break;
                case true:
                    {
                        SetAllCheckState(true);
                        cb.IsChecked = true;
                    }
                    break;
                case false:
                    {
                        SetAllCheckState(false);
                    }
                    break;
            }
            // Button enablement is refreshed once, after all tags have changed, and the flag is
            // only cleared afterwards.
            UpdateOperationButtonEnable();
            _isDataGridHeaderCheckBoxUpdating = false;
        }

        private void On_BTN_DropDwon_Power_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {
                // Power menu items carry their action in Tag as a string: "0" sends power off, "1"
                // power on, and any other tag does nothing.
                String tag = (String)item.Tag;
                switch (tag)
                {
                    case "0":
                        Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_PowerOFF);
                        _vm.SendPowerCommands(StateEnum.PowerStates.Off, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                    case "1":
                        Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_PowerON);
                        _vm.SendPowerCommands(StateEnum.PowerStates.On, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                }
            }
        }

        private void On_BTN_DropDown_WOL_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_WOL);
            _vm.SendWOL(CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        private void On_BTN_DropDwon_InputSource_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {
                Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_InputSource, new Dictionary<string, string>()
                {
                    { "Data", item.Header.ToString() }
                });
                // The header text is both the analytics data value and the source name sent; the
                // Tag is the write number set in On_InputSourceMenuItem_Initialized.
                _vm.SendSwitchInputSourceCommands(item.Header.ToString(), (String)item.Tag, CommandFromEnumerator.ClickEnum.DropDownMenu);
            }
        }

        private void On_BTN_DropDown_AVMute_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {
                String tag = (String)item.Tag;
                // Same Tag convention as the power menu: "0" turns AV mute off, "1" turns it on.
                switch (tag)
                {
                    case "0":
                        Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_AVMuteOFF);
                        _vm.SendMuteCommands(StateEnum.MuteStates.AVmuteOff, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                    case "1":
                        Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_AVMuteON);
                        _vm.SendMuteCommands(StateEnum.MuteStates.AVmuteOn, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                }
            }
        }

        private void On_BTN_DropDown_Mute_Clicked(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {
                String tag = (String)item.Tag;
                // Audio mute uses the same convention: "0" sends AmuteOff, "1" sends AmuteOn.
                switch (tag)
                {
                    case "0":
                        Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_MuteOFF);
                        _vm.SendMuteCommands(StateEnum.MuteStates.AmuteOff, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                    case "1":
                        Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_MuteON);
                        _vm.SendMuteCommands(StateEnum.MuteStates.AmuteOn, CommandFromEnumerator.ClickEnum.DropDownMenu);
                        break;
                }
            }
        }

        private void On_BTN_DropDown_BroadcastSend_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_BroadcastSend);
            _vm.SendBroadcastMessageCommand(CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        private void On_BTN_DropDown_BroadcastClear_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.GroupView_DropDown_BroadcastStop);
            _vm.ClearBroadcastMessageCommand(CommandFromEnumerator.ClickEnum.DropDownMenu);
        }

        private void On_BTN_Favorite_Click(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.GroupView_OpenFavorite);
            _vm.ShowFavoriteSelectDialog();
        }

        private void On_GroupDevice_CheckedChanged(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb == null)
                return;

            // Unchecked and indeterminate both count as false, so the group's devices are only
            // checked when the box is strictly true.
            bool isChecked = cb.IsChecked == true;

            CollectionViewGroup cvg = cb.DataContext as CollectionViewGroup;
            if (cvg == null)
                return;

            // The group check box sits on a CollectionViewGroup, so its state is pushed to every
            // device row in that group; the foreach cast expects each item to be a GroupDeviceVM.
            foreach (GroupDeviceVM d in cvg.Items)
            {
                d.IsChecked = isChecked;                
            }

            // Skipped during a header click, since that handler refreshes the header and buttons
            // itself once at the end.
            if (_isDataGridHeaderCheckBoxUpdating == false)
            {
                UpdateHeaderCheckBox();
                UpdateOperationButtonEnable();
            }
        }

        /// <summary>
        /// Adding or removing group tags can change whether all, none or some are checked, so the
        /// header state and button enablement are recomputed unless a header click is in progress.
        /// </summary>
        private void On_GroupTagCollectionCountChanged(GroupViewDataContextVM sender)
        {
            if (_isDataGridHeaderCheckBoxUpdating == false)
            {
                UpdateHeaderCheckBox();
                UpdateOperationButtonEnable();                
            }
        }

        private void On_GroupTag_Expander_Expanded(object sender, RoutedEventArgs e)
        {
            Expander script = sender as Expander;
            if (script != null)
            {
                CollectionViewGroup cvg = script.DataContext as CollectionViewGroup;
                if (cvg != null)
                {
                    // Only the first item of the group is inspected; if it has no OrigDevice the
                    // expander is collapsed again at once, so such a group cannot stay open.
                    GroupDeviceVM gd = cvg.Items[0] as GroupDeviceVM;
                    if (gd != null)
                    {
                        if (gd.OrigDevice == null)
                        {
                            script.IsExpanded = false;
                        }
                    }
                }
            }
        }

        private void On_BTN_FavorScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            // Moves the favorites strip 20 units left per click; the arrow buttons' enabled state
            // is then updated by the ScrollChanged handler.
            SV_FavorList.ScrollToHorizontalOffset(SV_FavorList.HorizontalOffset - 20);
        }

        private void On_BTN_FavorScrollRight_Click(object sender, RoutedEventArgs e)
        {
            SV_FavorList.ScrollToHorizontalOffset(SV_FavorList.HorizontalOffset + 20);
        }

        private void On_SV_MapHeader_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Arrows are enabled only when scrolling that way is possible: left when the offset is
            // above 0, right while it is below ScrollableWidth. Example: ScrollableWidth 100 and
            // offset 100 enable left and disable right; with no visible scroll bar both are
            // disabled.
            if (SV_FavorList.ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                if (SV_FavorList.HorizontalOffset != 0)
                    BTN_FavorScrollLeft.IsEnabled = true;
                else
                    BTN_FavorScrollLeft.IsEnabled = false;

                if (SV_FavorList.HorizontalOffset != SV_FavorList.ScrollableWidth)
                    BTN_FavorScrollRight.IsEnabled = true;
                else
                    BTN_FavorScrollRight.IsEnabled = false;
            }
            else
            {
                BTN_FavorScrollRight.IsEnabled = false;
                BTN_FavorScrollLeft.IsEnabled = false;
            }
        }

        private void On_BTN_LensSettings_Clicked(object sender, RoutedEventArgs e)
        {
            Analytics.WriteEvent(AnalyticsEvents.GroupView_LensSetting);

            // The lens dialog model is built over every projector, then only devices belonging to
            // checked group tags are pre-checked; a device found in several checked tags is simply
            // marked again.
            List<DeviceVM> list = new List<DeviceVM>(_vm.ProjectorList);
            LensSettingControlVM vm = new LensSettingControlVM(list);

            List<GroupTagVM> checkedGTs = _vm.GetCheckedGroupTagList();

            foreach (GroupTagVM gd in checkedGTs)
            {
                foreach (DeviceVM d in gd.ChildDeviceColle)
                {
                    // Devices are matched by reference against each entry's OrigDevice; a device
                    // with no lens entry is skipped.
                    LensSettingDeviceVM lensSetting  = vm.DeviceColle.FirstOrDefault(x => x.OrigDevice == d);

                    if (lensSetting != null)
                    {
                        lensSetting.IsCheckedInit = true;
                    }
                }
            }

            _vm.ParentVM.ShowLensSettingDialog(vm);
        }

        private void On_InputSourceMenuItem_Initialized(object sender, EventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item == null)
                return;

            // Existing children are cleared first, so the submenu holds exactly one item per input
            // source: display string as Header, write number as Tag, each wired to the input
            // source click handler.
            item.Items.Clear();
            List<InputSourceEnum> inputEnums = InputSourceEnumerator.CreateInputSourceHeaderList();
            foreach (InputSourceEnum inputEnum in inputEnums)
            {
                MenuItem newItem = new MenuItem();
                newItem.Header = InputSourceEnumerator.GetString(inputEnum);
                newItem.Tag = InputSourceEnumerator.ConvertWriteNumber(inputEnum).ToString();
                newItem.Click += On_BTN_DropDwon_InputSource_Clicked;
                item.Items.Add(newItem);
            }
        }

        private void On_BTN_CustomCommandItem_Click(object sender, RoutedEventArgs e)
        {
            Button item = sender as Button;
            if (item == null)
                return;

            // The button's Tag holds the context menu it belongs to; closing it dismisses the menu
            // once a custom command item is clicked.
            ContextMenu menu = item.Tag as ContextMenu;
            if (menu == null)
                return;

            menu.IsOpen = false;
        }

        private void ConsoleWrite(object message)
        {
            // Any exception, including a null message failing on ToString, is caught and
            // discarded, so the subscription callback never throws.
            try
            {
                UpdateLog(message.ToString());
            }
            catch
            {

            }
        }

        private void UpdateLog(String log)
        {
            // Only messages whose text contains the Groupview view name are shown; log lines that
            // do not name this view are ignored.
            if (log.IndexOf(CommandFromEnumerator.ViewEnum.Groupview.ToString()) >= 0)
            {
                _consoleLogVM.UpdateLog(log);
            }
        }

        private void SetAllCheckState(bool bSet)
        {
            // Applies the same state to every group tag in the view model's collection, used by
            // the header check box.
            foreach (GroupTagVM gt in _vm.GroupTagColle)
            {
                gt.IsChecked = bSet;
            }
        }

        private CheckBox GetDataGridHeaderCheckBox()
        {
            DataGridColumnHeadersPresenter presenter = null;
            // Finds the header check box by walking the grid's visual tree: first the presenter
            // named PART_ColumnHeadersPresenter, then the CheckBox named CKB_DataGridHeader inside
            // it; returns null if either is not found.
            presenter = LayoutTreeHelper.GetVisualChild2<DataGridColumnHeadersPresenter>(DG_Groups, v => v.Name == "PART_ColumnHeadersPresenter");
            if (presenter != null)
            {
                CheckBox cb = LayoutTreeHelper.GetVisualChild2<CheckBox>(presenter, v => v.Name == "CKB_DataGridHeader");
                return cb;
            }
            return null;
        }

        private List<GroupTagVM> GetCheckedGroupTagList()
        {
            // Builds its own list from GroupTagColle for the header state, while button enablement
            // counts through the view model's GetCheckedGroupTagList.
            List<GroupTagVM> checkedList = new List<GroupTagVM>();

            foreach (GroupTagVM gt in _vm.GroupTagColle)
            {
                if (gt.IsChecked)
                {
                    checkedList.Add(gt);
                }
            }

            return checkedList;
        }

        private void UpdateHeaderCheckBox()
        {
            List<GroupTagVM> checkedList = GetCheckedGroupTagList();
            CheckBox checkbox = GetDataGridHeaderCheckBox();
            // If the header check box is not in the visual tree yet, the header is left unchanged.
            if (checkbox == null)
                return;

            // All checked gives true, none gives false, anything between gives null. Example: 3
            // tags with 1 checked gives null; an empty collection matches 0 equals 0 in the first
            // branch and gives true.
            if (checkedList.Count == _vm.GroupTagColle.Count)
            {
                checkbox.IsChecked = true;
            }
            else if (checkedList.Count == 0)
            {
                checkbox.IsChecked = false;
            }
            else
            {
                checkbox.IsChecked = null;
            }
        }

        private void UpdateOperationButtonEnable()
        {
            // Properties needs exactly one checked group tag, Delete needs at least one. Example:
            // 2 checked enables Delete but disables Properties; 0 disables both.
            int checkedCount = _vm.GetCheckedGroupTagList().Count;
            if (checkedCount == 1)
            {
                BTN_GroupTagProperty.IsEnabled = true;
            }
            else
            {
                BTN_GroupTagProperty.IsEnabled = false;
            }

            if (checkedCount > 0)
            {
                BTN_GroupTagRemove.IsEnabled = true;
            }
            else
            {
                BTN_GroupTagRemove.IsEnabled = false;
            }
        }
    }
}
