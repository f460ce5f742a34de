/*
 * Keeps the rows of a grouped device view and sends control commands to the devices in checked
 * group tags. The group tags and the device list are read through ParentVM, so ParentVM must be
 * set before the rows are built or any command runs. DeviceColle holds one row per (group tag,
 * device) pair, plus one row with a null device for each tag that has no devices; GroupDeviceColle
 * groups those rows by GroupTagID. For each command, the checked tags are turned into a map from
 * device to tag names, and the send action is called once per distinct device. Adding, deleting or
 * rebuilding groups resets the empty/list visibility and raises GroupTagCollectionCountChanged;
 * deleting and editing also save through ParentVM.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System;
using System.Windows;
using System.Windows.Data;
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.View;

namespace lanlaLia.ViewModel
{
    public class GroupViewDataContextVM:ViewModelBase
    {
        /// <summary>
        /// Signature of GroupTagCollectionCountChanged; the only argument is the view model whose
        /// group tags changed.
        /// </summary>
        public delegate void GroupTagCollectionCountChangedEventDelegate(GroupViewDataContextVM sender);
        /// <summary>
        /// Built on the first read of GroupDeviceColle and reused after that.
        /// </summary>
        private CollectionView _groupDeviceColle;
        private Visibility _emptyGroupVisibility;
        private Visibility _groupListVisibility;
        private bool _isVisible = false;
        private CommandBase _cmdAddGroupTag;
        private CommandBase _cmdHistory;
        private CommandBase _cmdShowCustomCommandList;
        
        /// <summary>
        /// GroupListVisibility is not set here and keeps the enum default, Visible, so both panels
        /// count as visible until ShowEmptyGroup first runs.
        /// </summary>
        public GroupViewDataContextVM()
        {
            DeviceColle = new ObservableCollection<GroupDeviceVM>();
            EmptyGroupVisibility = Visibility.Visible;

        }

        public Visibility EmptyGroupVisibility
        {
            get { return _emptyGroupVisibility; }
            set
            {
                if (_emptyGroupVisibility != value)
                {
                    _emptyGroupVisibility = value;
                    RaisePropertyChanged("EmptyGroupVisibility");
                }
            }
        }

        /// <summary>
        /// Unlike EmptyGroupVisibility, this raises PropertyChanged on every set, even when the
        /// value is unchanged.
        /// </summary>
        public Visibility GroupListVisibility
        {
            get { return _groupListVisibility; }
            set
            {
                _groupListVisibility = value;
                RaisePropertyChanged("GroupListVisibility");
            }
        }

        /// <summary>
        /// Source of the pass-through collections below, which return null while this is unset.
        /// AddGroup, DeleteGroup and UpdateGroupDeviceColle enumerate or change GroupTagColle and
        /// ProjectorList directly, so this must be assigned before they are called.
        /// </summary>
        public MainVM ParentVM { get; set; }
        /// <summary>
        /// Rebuilt in place by Clear and Add rather than replaced. The cached GroupDeviceColle view
        /// wraps this instance, so assigning a new collection after the first read leaves the view
        /// on the old one.
        /// </summary>
        public ObservableCollection<GroupDeviceVM> DeviceColle { get; set; }

        public ObservableCollection<DeviceVM> ProjectorList
        {
            get
            {
                return ParentVM?.ProjectorList;
            }
        }

        public ViewableCollection<object> Groups
        {
            get
            {
                return ParentVM?.Groups;
            }
        }

        public ObservableCollection<FavoriteCommandVM> FavoriteCommandColle
        {
            get
            {
                return ParentVM?.FavoriteCommandColle;
            }
        }

        public ObservableCollection<CustomCommandVM> CustomCommandColle
        {
            get
            {
                return ParentVM?.CustomCommandColle;
            }
        }

        public MonitorGridColumnFilterVM MonitorGridColumnFilterDataContext
        {
            get
            {
                return ParentVM?.MonitorGridColumnFilterDataContext;
            }
        }

        public ObservableCollection<GroupTagVM> GroupTagColle
        {
            get
            {
                return ParentVM?.GroupTagColle;
            }
        }

        /// <summary>
        /// The first read builds the rows and the grouped view. Later rebuilds of DeviceColle show
        /// up through this same view because it wraps the observable collection.
        /// </summary>
        public CollectionView GroupDeviceColle
        {
            get
            {
                if(_groupDeviceColle == null)
                {
                    _groupDeviceColle = InitGroupDeviceColle();
                }
                return _groupDeviceColle;
            }
        }

        //外部Trigger

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if(value!=_isVisible)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }


        //ShortCut 
        public CommandBase CmdAddGroupTag
        {
            get
            {
                // Created once and cached. The command only forwards its key to ExecuteCommand, so
                // its effect is decided by whatever CommandAction is assigned; the second
                // constructor argument is null.
                return _cmdAddGroupTag
                    ?? (_cmdAddGroupTag = new CommandBase(x => ExecuteCommand("CmdAddGroupTag"), null));
            }
        }

        public CommandBase CmdHistory
        {
            get
            {
                return _cmdHistory
                    ?? (_cmdHistory = new CommandBase(x => ExecuteCommand("CmdHistory"), null));
            }
        }

        public CommandBase CmdShowCustomCommandList
        {
            get
            {
                return _cmdShowCustomCommandList
                    ?? (_cmdShowCustomCommandList = new CommandBase(x => ExecuteCommand("CmdShowCustomCommandList"), null));
            }
        }

        //Function Delegate
        public Func<string, GroupViewDataContextVM, bool> CommandAction { get; set; }
        /// <summary>
        /// Does nothing when CommandAction is unset, and the bool it returns is discarded.
        /// </summary>
        public void ExecuteCommand(string cmdKey)
        {
            if (CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }
        }

        //Event
        public event GroupTagCollectionCountChangedEventDelegate GroupTagCollectionCountChanged;



        #region ==========功能==========
        public void OpenGroupTagPropertyDialog()
        {
            // Only the first checked tag, in GroupTagColle order, is edited; other checked tags
            // are ignored.
            GroupTagVM grouptag = GroupTagColle.FirstOrDefault(x => x.IsChecked);           
            if (grouptag == null)
            {
                return;
            }

            AddGroupTagDialog dialog = new AddGroupTagDialog(grouptag);
            dialog.Owner = ParentVM.MainOwner;
            // The dialog is given the full ProjectorList, so any known device can be offered for
            // the tag.
            dialog.DeviceColle = this.ProjectorList;
            if (dialog.ShowDialog() == true)
            {
                GroupTagVM vm = dialog.Result;
                // Rows are rebuilt only after a confirmed dialog that returns a result. Rebuilding
                // also raises GroupTagCollectionCountChanged, and the settings are saved after it.
                if (vm != null)
                {
                   UpdateGroupDeviceColle();
                    Save();

                }
            }
        }

        //刪除群組裡的投影機
        public void DeleteGroup()
        {
            // Every checked tag is deleted after a single confirmation. Nothing happens when none
            // are checked.
            List<GroupTagVM> grouptagList = GetCheckedGroupTagList();
            if (grouptagList.Count == 0)
            {
                return;
            }

            // The localized warning text has "?" appended to turn it into the confirmation
            // question.
            string y = Application.Current.FindResource("str_WarningDeleteGroup1") + "?";
            if (MessageDialog.Show(y, "", true, null) == true)
            {
                //移除DeviceVM內相對應的GruopTag
                foreach (GroupTagVM gtvm in grouptagList)
                {
                    //刪除GroupView內的集合
                    List<GroupDeviceVM> deleteColle = new List<GroupDeviceVM>();
                    // Matching rows are collected into a separate list first, because removing
                    // from DeviceColle while enumerating it would throw InvalidOperationException.
                    foreach (GroupDeviceVM gdvm in DeviceColle)
                    {
                        if (gdvm.OrigGroupTag == gtvm)
                        {
                            deleteColle.Add(gdvm);
                        }
                    }

                    //刪除GroupView內的集合
                    foreach (GroupDeviceVM gdvm in deleteColle)
                    {
                        // Placeholder rows for empty groups have a null OrigDevice, so the tag is
                        // detached from a device only when one exists.
                        gdvm.OrigDevice?.DeleteGroupTag(gtvm);
                        DeviceColle.Remove(gdvm);
                    }
                    GroupTagColle.Remove(gtvm);
                }

                // Visibility is recomputed only after all deletions, then the change is saved and
                // the event is raised.
                ShowEmptyGroup(GroupTagColle.Count == 0);

                Save(); 
                RaiseGroupTagColleChanged();

            }
        }

        /// <summary>
        /// Adds one row per child device, or a single placeholder row with a null device when the
        /// tag has none, then registers the tag. Unlike DeleteGroup, this does not save. Because a
        /// tag was just added, the ShowEmptyGroup argument is always false here.
        /// </summary>
        public void AddGroup(GroupTagVM groupTag)
        {
            foreach (DeviceVM device in groupTag.ChildDeviceColle)
            {
                GroupDeviceVM vm = new GroupDeviceVM(groupTag, device);
                DeviceColle.Add(vm);
            }
            if (groupTag.ChildDeviceColle.Count == 0)
            {
                GroupDeviceVM vm = new GroupDeviceVM(groupTag, null);
                DeviceColle.Add(vm);
            }
            GroupTagColle.Add(groupTag);

            ShowEmptyGroup(GroupTagColle.Count == 0);

            RaiseGroupTagColleChanged();
        }

        /// <summary>
        /// Device rows come from each device's own GroupTagColle, while placeholders come from each
        /// tag's ChildDeviceColle. Example: device A tagged G1 and G2, device B tagged G1, and an
        /// empty tag G3 give the rows (G1,A), (G2,A), (G1,B), (G3,null). InitGroupDeviceColle
        /// repeats this logic, so the two must be kept in step.
        /// </summary>
        public void UpdateGroupDeviceColle()
        {
            DeviceColle.Clear();
            foreach (DeviceVM device in ProjectorList)
            {
                foreach (GroupTagVM grouptag in device.GroupTagColle)
                {
                    GroupDeviceVM groupDeviceVM = new GroupDeviceVM(grouptag, device);
                    DeviceColle.Add(groupDeviceVM);
                }

            }
            //若群組沒有歸類投影機 : Device為NULL
            foreach (GroupTagVM grouptag in GroupTagColle)
            {
                if (grouptag.ChildDeviceColle.Count == 0)
                {
                    GroupDeviceVM vm = new GroupDeviceVM(grouptag, null);
                    DeviceColle.Add(vm);
                }

            }
            ShowEmptyGroup(GroupTagColle.Count == 0);
            RaiseGroupTagColleChanged();
        }

        //==========處理空集合的畫面呈現==========
        public void ShowEmptyGroup(bool isEmpty)
        {
            // Exactly one of the two panels is visible at a time: the empty-state panel or the
            // group list.
            if (isEmpty)
            {
                EmptyGroupVisibility = Visibility.Visible;
                GroupListVisibility = Visibility.Collapsed;

            }
            else
            {
                EmptyGroupVisibility = Visibility.Collapsed;
                GroupListVisibility = Visibility.Visible;

            }
        }


        //==========指令功能==========
        //PJLinkCommand
        public void SendInputCommand(string cmdText, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ExecuteControlCommand(clickFrom, (checkedDevice, cmdFrom) => { ParentVM.SendInputCommand(checkedDevice, cmdText, cmdFrom); });
        }

        public void SendCustomCommand(string cmdText, CommandFromEnumerator.ClickEnum clickFrom)
        {
            // Uses the same ParentVM.SendInputCommand as SendInputCommand, so custom commands
            // differ only in the click-source tag carried in the from-string.
            ExecuteControlCommand(clickFrom, (checkedDevice, cmdFrom) => { ParentVM.SendInputCommand(checkedDevice, cmdText, cmdFrom); });
        }

        public void SendPowerCommands(StateEnum.PowerStates cmd, CommandFromEnumerator.ClickEnum clickFrom)
        {
            // Only power-off asks for confirmation. Any dialog result other than true, including
            // closing the dialog, cancels the whole send.
            if (cmd == StateEnum.PowerStates.Off)
            {
                string allText = Application.Current.FindResource("str_AreYouSureToPowerOff").ToString();
                if (MessageDialog.Show(allText, "", true, null) != true)
                {
                    return;
                }
            }

            // Power commands go through SingletonCmd.Instance rather than ParentVM.
            ExecuteControlCommand(clickFrom, (checkedDevice, cmdFrom) => { SingletonCmd.Instance.SendPowerCommand(cmd, checkedDevice, cmdFrom); });
        }

        public void SendWOL(CommandFromEnumerator.ClickEnum clickFrom)
        {
            ExecuteControlCommand(clickFrom, (checkedDevice, cmdFrom) => { ParentVM.SendWOL(checkedDevice, cmdFrom); });
        }

        public void SendMuteCommands(StateEnum.MuteStates cmd, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ExecuteControlCommand(clickFrom, (checkedDevice, cmdFrom) => { ParentVM.SendMuteCommands(checkedDevice, cmd, cmdFrom); });
        }

        public void SendSwitchInputSourceCommands(string name, string index, CommandFromEnumerator.ClickEnum clickFrom)
        {
            ExecuteControlCommand(clickFrom, (checkedDevice, cmdFrom) => { ParentVM.SendSwitchInputSourceCommands(checkedDevice, name, index, cmdFrom); });
        }

        public void SendBroadcastMessageCommand(CommandFromEnumerator.ClickEnum clickFrom)
        {
            // Unlike ExecuteControlCommand, this checks for checked devices before asking for
            // text, so the text is requested once and shared by all devices. An empty string from
            // the dialog sends nothing.
            var tupleColle = BatchGroupTag();

            // The count sums tag memberships, so a device in two checked tags counts twice. Only
            // the test against zero matters here.
            int checkedDeviceCount = GetCheckedDeivceCount();
            if (checkedDeviceCount > 0)
            {
                string text = ParentVM.ShowInputBroadcastMessageDialog();
                if (text != "")
                {

                    foreach (var tuple in tupleColle)
                    {
                        var cmdFrom = FormatCommandFrom(clickFrom, tuple.Item2);
                        ParentVM.SendBroadcastMessageCommand(tuple.Item1, text, cmdFrom);
                    }
                }
            }
            else
            {
                string allText = Application.Current.FindResource("str_ErrorNoProjector").ToString();
                MessageDialog.Show(allText, "", false, null);
            }
        }

        public void ClearBroadcastMessageCommand(CommandFromEnumerator.ClickEnum clickFrom)
        {
            ExecuteControlCommand(clickFrom, (checkedDevice, cmdFrom) => { ParentVM.ClearBroadcastMessageCommand(checkedDevice, cmdFrom); });
        }
        #endregion

        /// <summary>
        /// One call per distinct device in the checked tags, each receiving a one-item collection
        /// and a from-string that names every checked tag holding that device. Example: checked G1
        /// {A, B} and G2 {B} give the calls (A, "G1") and (B, "G1+G2"). When no device is found, an
        /// error dialog is shown instead.
        /// </summary>
        public void ExecuteControlCommand(CommandFromEnumerator.ClickEnum clickFrom, Action<ObservableCollection<DeviceVM>,string> cmdMethod)
        {
            var tupleColle = BatchGroupTag();
            if (tupleColle.Count == 0)
            {
                string allText = Application.Current.FindResource("str_ErrorNoProjector").ToString();
                MessageDialog.Show(allText, "", false, null);
            }
            else
            {
                foreach (var tuple in tupleColle)
                {
                    var cmdFrom = FormatCommandFrom(clickFrom, tuple.Item2);
                    cmdMethod(tuple.Item1, cmdFrom);
                }
            }
        }

        //Panel
        public void ShowFavoriteSelectDialog()
        {
            ParentVM.ShowFavoriteSelectDialog();
        }

        public void ExecuteFavoriteCommand(string cmdKey, FavoriteCommandVM sender)
        {
            if (sender == null)
            {
                return;
            }

            // Only the "CmdClick" key acts; any other key is ignored.
            switch (cmdKey)
            {
                case "CmdClick":
                    switch (sender.FavoriteType)
                    {
                        // An empty favorite slot sends nothing and logs no analytics event.
                        case FavoriteEnum.Empty:
                            break;
                        case FavoriteEnum.PowerON:
                            Analytics.WriteEvent(AnalyticsEvents.GroupView_Favorite_PowerON, null);
                            SendPowerCommands(StateEnum.PowerStates.On, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.PowerOFF:
                            Analytics.WriteEvent(AnalyticsEvents.GroupView_Favorite_PowerOFF, null);
                            SendPowerCommands(StateEnum.PowerStates.Off, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.AVMuteON:
                            Analytics.WriteEvent(AnalyticsEvents.GroupView_Favorite_AVMuteON, null);
                            SendMuteCommands(StateEnum.MuteStates.AVmuteOn, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.AVMuteOFF:
                            Analytics.WriteEvent(AnalyticsEvents.GroupView_Favorite_AVMuteOFF, null);
                            SendMuteCommands(StateEnum.MuteStates.AVmuteOff, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.MuteON:
                            Analytics.WriteEvent(AnalyticsEvents.GroupView_Favorite_MuteON, null);
                            SendMuteCommands(StateEnum.MuteStates.AmuteOn, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.MuteOFF:
                            Analytics.WriteEvent(AnalyticsEvents.GroupView_Favorite_MuteOFF, null);
                            SendMuteCommands(StateEnum.MuteStates.AmuteOff, CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.WOL:
                            Analytics.WriteEvent(AnalyticsEvents.GroupView_Favorite_WOL, null);
                            SendWOL(CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                        case FavoriteEnum.InputSource:
                            // Only the input-source favorite attaches metadata to its analytics
                            // event. The index is sent as a string alongside the source name.
                            var metaData = new Dictionary<string, string>();
                            metaData.Add("Data", sender.CommandText);
                            Analytics.WriteEvent(AnalyticsEvents.GroupView_Favorite_InputSource, metaData);
                            SendSwitchInputSourceCommands(sender.CommandText, sender.InputSourceIndex.ToString(), CommandFromEnumerator.ClickEnum.Favorite);
                            break;
                    }
                    break;
            }
        }

        public void ExecutCustomCommand(string cmdKey, CustomCommandVM sender)
        {
            // The analytics event is written before the key is checked, so a key other than
            // "CmdClick" still records a send event even though nothing is sent.
            var metaData = new Dictionary<string, string>();
            metaData.Add("Data", sender.CommandText);
            Analytics.WriteEvent(AnalyticsEvents.GroupView_CustomCommand_Send, metaData);

            switch (cmdKey)
            {
                case "CmdClick":
                    SendCustomCommand(sender.CommandText, CommandFromEnumerator.ClickEnum.CustomCommand);
                    break;
            }
        }

        /// <summary>
        /// Keeps GroupTagColle order, which in turn sets the order of tag names in the "+"-joined
        /// from-strings.
        /// </summary>
        public List<GroupTagVM> GetCheckedGroupTagList()
        {
            List<GroupTagVM> grouptagList = new List<GroupTagVM>();
            foreach (GroupTagVM vm in GroupTagColle)
            {
                if (vm.IsChecked)
                {
                    grouptagList.Add(vm);
                }
            }
            return grouptagList;
        }

        #region ==========ViewModelMethod==========
        public void UpdateMultiLanguage()
        {
        }
        /// <summary>
        /// Does nothing while ParentVM is unset.
        /// </summary>
        public void Save()
        {
            ParentVM?.SaveSetting();
        }
        #endregion
        
        #region --------私有Method--------
        /// <summary>
        /// Builds the same rows as UpdateGroupDeviceColle, then groups the default view by
        /// GroupTagID so that rows of one tag are shown together. Unlike UpdateGroupDeviceColle, it
        /// does not raise GroupTagCollectionCountChanged.
        /// </summary>
        private CollectionView InitGroupDeviceColle()
        {
            DeviceColle.Clear();
            foreach (DeviceVM device in ProjectorList)
            {
                foreach (GroupTagVM grouptag in device.GroupTagColle)
                {
                    GroupDeviceVM groupDeviceVM = new GroupDeviceVM(grouptag, device);
                    DeviceColle.Add(groupDeviceVM);
                }

            }

            //若群組沒有歸類投影機 : Device為NULL
            foreach (GroupTagVM grouptag in GroupTagColle)
            {
                if (grouptag.ChildDeviceColle.Count == 0)
                {
                    GroupDeviceVM vm = new GroupDeviceVM(grouptag, null);
                    DeviceColle.Add(vm);
                }

            }

            // GetDefaultView returns the view shared by every binding to DeviceColle, so the
            // grouping added below applies to all of them.
            _groupDeviceColle = (CollectionView)CollectionViewSource.GetDefaultView(DeviceColle);
            var group = new GroupDeviceVM();
            PropertyGroupDescription description = new PropertyGroupDescription("GroupTagID");
            _groupDeviceColle.GroupDescriptions.Add(description);

            ShowEmptyGroup(GroupTagColle.Count == 0);

            return _groupDeviceColle;

        }

        /// <summary>
        /// Inverts the checked tags into a map from device to the tags that contain it, so that a
        /// device in several checked tags receives one command rather than one per tag.
        /// </summary>
        private List<Tuple<ObservableCollection<DeviceVM>, string>> BatchGroupTag()
        {
            List<GroupTagVM> grouptagList = GetCheckedGroupTagList();
            Dictionary<DeviceVM, List<GroupTagVM>> deviceDictionary = new Dictionary<DeviceVM, List<GroupTagVM>>();
            foreach (GroupTagVM grouptag in grouptagList)
            {
                foreach (DeviceVM device in grouptag.ChildDeviceColle)
                {
                    // Devices are matched by DeviceVM equality; a device listed under two checked
                    // tags gains a second tag entry instead of a second key.
                    if (deviceDictionary.ContainsKey(device))
                    {
                        deviceDictionary[device].Add(grouptag);
                    }
                    else
                    {
                        deviceDictionary.Add(device, new List<GroupTagVM>() { grouptag });
                    }
                }
            }
            List<Tuple<ObservableCollection<DeviceVM>, string>> result = new List<Tuple<ObservableCollection<DeviceVM>, string>>();
            foreach (DeviceVM device in deviceDictionary.Keys)
            {
                string logText = "";
                foreach (GroupTagVM grouptag in deviceDictionary[device])
                {
                    // Joins the tag names with "+" in checked-tag order. Example: G1 then G2 gives
                    // "G1+G2".
                    if (logText == "")
                        logText = grouptag.Name;
                    else
                        logText = logText + "+" + grouptag.Name;
                }

                ObservableCollection<DeviceVM> deviceColle = new ObservableCollection<DeviceVM>() { device };
                result.Add(new Tuple<ObservableCollection<DeviceVM>, string>(deviceColle, logText));

            }
            return result;
        }


        /// <summary>
        /// The from-string always names the Menu type and the Groupview view; only the click source
        /// and the joined tag names vary.
        /// </summary>
        private string FormatCommandFrom(CommandFromEnumerator.ClickEnum clickFrom, string groupName = "")
        {
            string cmdFrom = CommandFromEnumerator.GetFormatString(CommandFromEnumerator.TypeEnum.Menu, CommandFromEnumerator.ViewEnum.Groupview, clickFrom, groupName);
            return cmdFrom;
        }


        /// <summary>
        /// Counts memberships rather than distinct devices, so it can be higher than the number of
        /// tuples BatchGroupTag returns.
        /// </summary>
        private int GetCheckedDeivceCount()
        {
            List<GroupTagVM> grouptagList = GetCheckedGroupTagList();

            int deviceCount = 0;

            foreach (GroupTagVM groupTag in grouptagList)
            {
                deviceCount += groupTag.ChildDeviceColle.Count;
            }
            return deviceCount;
        }

        /// <summary>
        /// Raised synchronously, with this instance as the sender, and only when a handler is
        /// attached.
        /// </summary>
        private void RaiseGroupTagColleChanged()
        {
            if (GroupTagCollectionCountChanged != null)
            {
                GroupTagCollectionCountChanged(this);
            }
        }

        #endregion

    }
}
