/*
 * Models one group node in a tree of groups and devices for a WPF view, and keeps each view-model
 * collection in step with the GroupModel it wraps. AllItems holds the direct children, with groups
 * kept ahead of devices. DeviceColle flattens every device under the group, including those in
 * nested subgroups, and changes to it are pushed up the ParentGroup chain whenever children are
 * added or removed. Schedules flow downward: adding or deleting one here repeats it on every
 * child, and ScheduleEnableColle stays index-aligned with ScheduleColle. Error state and schedule
 * visibility are computed by walking the subtree, and child PropertyChanged events carry error
 * changes back up.
 */
using lanlaLia.Common;
using lanlaLia.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Every add and delete method below edits the view-model collection and the matching model
    /// list together. Changing only one side leaves them at different lengths, and index-based
    /// steps such as DeleteSchedule then pick the wrong entry.
    /// </summary>
    public class GroupVM : ViewModelBase, IProjItemViewModel
    {
        private GroupModel _model;

        /// <summary>
        /// Direct children only, mixing GroupVM and DeviceVM. Insertion keeps all groups before the
        /// first device, and GetGroupCount relies on that order.
        /// </summary>
        private readonly ViewableCollection<Object> _allItems = new ViewableCollection<object>();

        private ImageSource _icon;
        private Visibility _isScheduled;
        private bool _isErrorOccur;
        private bool _isSelected;
        private bool _isExpanded;
        private bool _isDragSelected;
        private bool _isDragExpanded;

        private ObservableCollection<ErrorProjector> _errorColle = new ObservableCollection<ErrorProjector>();
        /// <summary>
        /// Rebuilt by ReloadChildDevice: subgroup devices come first, then this group's direct
        /// devices.
        /// </summary>
        private ObservableCollection<DeviceVM> _deviceColle = new ObservableCollection<DeviceVM>(); // device 전체
        private ObservableCollection<ScheduleVM> _scheduleColle = new ObservableCollection<ScheduleVM>();
        /// <summary>
        /// Per-schedule enable flags for this group, matched to ScheduleColle by position rather
        /// than by key. Every insert or removal must happen at the same index in both lists.
        /// </summary>
        private ObservableCollection<Boolean> _scheduleEnableColle = new ObservableCollection<Boolean>();

        /// <summary>
        /// Null for a root group; AddGroup and the model constructor set it on each child.
        /// </summary>
        private GroupVM _parentGroup;

        /// <summary>
        /// Skips InitViewModel, so the group starts with an empty model and empty collections, and
        /// IsDragExpanded stays false, unlike the other two constructors.
        /// </summary>
        public GroupVM()
        {
            _isExpanded = true;
            _model = new GroupModel("", ""); // 모델 new로 생성
        }

        public GroupVM(string name, string memo)
        {
            InitViewModel(new GroupModel(name, memo));
        }

        /// <summary>
        /// Builds the whole subtree from an existing model; InitViewModel deduplicates the model's
        /// schedule lists and rebuilds every collection from them.
        /// </summary>
        public GroupVM(GroupModel model)
        {
            InitViewModel(model);
        }

        // ==============================

        public string Name
        {
            get { return _model.Name; }
            set
            {
                _model.Name = value;
                RaisePropertyChanged("Name");
            }
        }
        public string Memo
        {
            get { return _model.Memo; }
            set
            {
                _model.Memo = value;
                RaisePropertyChanged("Memo");
            }
        }
        public ImageSource Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                RaisePropertyChanged("Icon");
            }
        }
        public GroupVM ParentGroup
        {
            get { return _parentGroup; }
            set
            {
                _parentGroup = value;
                RaisePropertyChanged("ParentGroup");
            }
        }
        /// <summary>
        /// Recomputed on every read. The marker shows only if at least one schedule is enabled and
        /// is not a one-time event already in the past. The setter's value is overwritten on the
        /// next get, so setting it mainly raises the change notification.
        /// </summary>
        public Visibility IsScheduled
        {
            get
            {
                List<Boolean> result = new List<Boolean>();

                foreach(var s in ScheduleColle)
                {
                    Boolean isEnabled;
                    if (s.ComeFrom == this) // 자신이 가진 스케줄
                    {
                        isEnabled = s.Enable;
                    }
                    else // 다른 놈이 가진 스케줄에 속한 프로젝터
                    {
                        // An inherited schedule counts only if it is enabled at its source and
                        // every group under the source that contains this one has it enabled. This
                        // group's own flag for it must also be true.
                        isEnabled = IsFatherScheduleEnabled(s, s.ComeFrom as GroupVM, this);
                        if (isEnabled)
                        {
                            isEnabled = IsScheduleEnabled(s);
                        }

                    }


                    Console.WriteLine(string.Format($"schedule enable {isEnabled}"));
                    if (isEnabled == false)
                    {
                        result.Add(false);
                    }
                    else
                    {
                        // Only OneTimeEvent is checked for expiry; any other event type counts as
                        // active whenever it is enabled. Example: a one-time event dated yesterday
                        // adds false, so if it is the only schedule the marker is hidden.
                        var type = s.ScheduledEvent.GetType();

                        if (type == typeof(OneTimeEvent))
                        {
                            OneTimeEvent evt = s.ScheduledEvent as OneTimeEvent;
                            if (DateTime.Compare(evt.Date, DateTime.Now) < 0)
                            {
                                result.Add(false);
                                continue;
                            }
                        }
                        result.Add(true);
                    }
                }

                // An empty ScheduleColle leaves the list empty, which also yields Hidden.
                if (result.Where(x => x == true).Count() == 0)
                    _isScheduled = Visibility.Hidden;
                else
                    _isScheduled = Visibility.Visible;

                return _isScheduled;
            }
            set
            {
                _isScheduled = value;
                RaisePropertyChanged("IsScheduled");
            }
        }
        /// <summary>
        /// The getter ignores the stored field and always asks HasErrors, so a group reports an
        /// error exactly when some device below it does. The setter only stores the value and tells
        /// bindings to re-read.
        /// </summary>
        public bool IsErrorOccur
        {
            get
            {
                return HasErrors();
            }
            set
            {
                _isErrorOccur = value;
                RaisePropertyChanged("IsErrorOccur");
            }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value; RaisePropertyChanged("IsSelected");
            }
        }
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value; RaisePropertyChanged("IsExpanded");
            }
        }
        public bool IsDragSelected
        {
            get { return _isDragSelected; }
            set
            {
                _isDragSelected = value;
                RaisePropertyChanged("IsDragSelected");
            }
        }
        public bool IsDragExpanded
        {
            get { return _isDragExpanded; }
            set
            {
                _isDragExpanded = value;
                RaisePropertyChanged("IsDragExpanded");
            }
        }
        public ViewableCollection<Object> AllItems
        {
            get { return _allItems; }
        }
        public ObservableCollection<ScheduleVM> ScheduleColle
        {
            get { return _scheduleColle; }
            set
            {
                _scheduleColle = value;
                RaisePropertyChanged("ScheduleColle");
            }
        }
        public ObservableCollection<bool> ScheduleEnableColle
        {
            get { return _scheduleEnableColle; }
            set
            {
                _scheduleEnableColle = value;
                RaisePropertyChanged("ScheduleEnableColle");
            }
        }
        public ObservableCollection<DeviceVM> DeviceColle
        {
            get
            {
                return _deviceColle;
            }
        }

        /// <summary>
        /// Replacing this collection raises no change notification, unlike ScheduleColle.
        /// </summary>
        public ObservableCollection<ErrorProjector> ErrorColle
        {
            get
            {
                return _errorColle;
            }
            set
            {
                _errorColle = value;
            }
        }

        /// <summary>
        /// Inserts the subgroup at the end of the group block so groups stay ahead of devices; for
        /// example, with children [G1, G2, D1] the new group lands at index 2. The model list is
        /// given the same index.
        /// </summary>
        public void AddGroup(GroupVM group)
        {
            int nInsertIndex = GetGroupCount();

            AllItems.Insert(nInsertIndex, group);
            _model.AllItems.Insert(nInsertIndex, group.GetModel());

            GroupVM curGroup = this;
            do // 부모 그룹 들로 device 추가 전파
            {
                // Contains keeps a device already listed at a level from being added twice, both
                // in the view list and in the model DeviceList.
                foreach (DeviceVM item in group.DeviceColle)
                {
                    if (!curGroup.DeviceColle.Contains(item))
                    {
                        curGroup.DeviceColle.Add(item);
                        curGroup.GetModel().DeviceList.Add(item.GetModel());
                    }
                }

                // ReloadChildDevice rebuilds only the view-model list at this level, so the model
                // DeviceList keeps the append made just above.
                curGroup.ReloadChildDevice();
                curGroup = curGroup.ParentGroup;
            }
            while (curGroup != null);

            // The new child inherits every schedule this group holds, and AddSchedule pushes each
            // one on down the child's subtree.
            foreach (ScheduleVM schItem in ScheduleColle)
            {
                group.AddSchedule(schItem);
            }

            // Subscribing routes the child's error changes to ChildChanged here.
            AddNotifyChildGroup(group);
            group.ParentGroup = this;
            group.GetModel().ParentGroup = _model;

            // IsErrorOccur is recomputed from the subtree, so raising it lets bindings pick up
            // errors the new child brings in.
            RaisePropertyChanged("IsErrorOccur");
        }
        /// <summary>
        /// Devices are appended after all groups. UpdateDeviceList then adds the device here and in
        /// every ancestor, skipping any level where it is already present, and the loop below
        /// rebuilds each ancestor's view list.
        /// </summary>
        public void AddDevice(DeviceVM device)
        {
            AllItems.Add(device);
            _model.AllItems.Add(device.GetModel());

            UpdateDeviceList(device, true);

            for (GroupVM currentParent = this.ParentGroup; currentParent != null; currentParent = currentParent.ParentGroup)
            {
                currentParent.ReloadChildDevice();
            }


            foreach (ScheduleVM schItem in ScheduleColle)
            {
                device.AddSchedule(schItem);
            }
            
            // A device whose IsStop is true gets StartMonitor(false) called when it joins this
            // group.
            if (device.IsStop == true)
            {
                device.StartMonitor(false);
            }

            AddNotifyChildProjector(device);
            device.ParentGroup = this;
            device.GetModel().ParentGroup = _model;

            RaisePropertyChanged("IsErrorOccur");
        }

        /// <summary>
        /// Detaches the subgroup first so its events stop reaching ChildChanged. With
        /// bPermanentlyDelete, each device in the subgroup's DeviceColle, nested ones included,
        /// goes through DeleteDevice so its thread and map binding are released.
        /// </summary>
        public void DeleteGroup(GroupVM delChild, bool bPermanentlyDelete)
        {
            delChild.ParentGroup = null;
            delChild.GetModel().ParentGroup = null;

            DeleteNotifyChildGroup(delChild);

            if (bPermanentlyDelete)
            {
                foreach (DeviceVM item in delChild.DeviceColle)
                {
                    DeleteDevice(item, bPermanentlyDelete);

                }

            }


            // Each device under the subgroup is then removed from this group's device list and
            // from every ancestor's.
            foreach (DeviceVM item in delChild.DeviceColle)
            {
                UpdateDeviceList(item, false);
            }

            // Only schedules held by this group are stripped from the detached subtree.
            foreach(ScheduleVM schItem in ScheduleColle)
            {
                delChild.DeleteSchedule(schItem);
            }

            AllItems.Remove(delChild);
            _model.AllItems.Remove(delChild.GetModel()); // gModel DeviceList 까지 Remove

            // Rebuilds the view device list from the children that remain after the removal.
            ReloadChildDevice();

            RaisePropertyChanged("IsErrorOccur");
        }

        /// <summary>
        /// Unhooks the device from this group, from this group's schedules and from every
        /// ancestor's device list. With bPermanentlyDelete it also clears the device's error flag,
        /// ends its thread and removes it from any bound map.
        /// </summary>
        public void DeleteDevice(DeviceVM delDevice, bool bPermanentlyDelete)
        {
            delDevice.ParentGroup = null;
            delDevice.GetModel().ParentGroup = null;

            DeleteNotifyChildProjector(delDevice);

            if (bPermanentlyDelete)
            {
                // The handler was removed just above, so this change does not reach ChildChanged.
                // The group's state is re-read through IsErrorOccur at the end of the method.
                delDevice.IsErrorOccur = false;
                delDevice.RemoveThread();

                if (delDevice.BindingMapData != null)
                {
                    delDevice.BindingMapData.DeleteDevice(delDevice);
                }

            }

            foreach (ScheduleVM schItem in ScheduleColle)
            {
                delDevice.DeleteSchedule(schItem);
            }
            UpdateDeviceList(delDevice, false);

            AllItems.Remove(delDevice);
            _model.AllItems.Remove(delDevice.GetModel()); // gModel DeviceList 까지 Remove


            ReloadChildDevice();

            RaisePropertyChanged("IsErrorOccur");
        }

        /// <summary>
        /// Adds the schedule to this group only once, using its current Enable as the starting
        /// flag. It then always recurses into every child, so a schedule already present here is
        /// still offered to every child.
        /// </summary>
        public void AddSchedule(ScheduleVM s)
        {

            if (!ScheduleColle.Contains(s))
            {
                ScheduleColle.Add(s);
                _model.ScheduleList.Add(s.GetModel());

                ScheduleEnableColle.Add(s.Enable);
                _model.ScheduleEnableList.Add(s.Enable);
            }


            foreach (var _vmItem in AllItems)
            {
                // Exact type comparison rather than is, so only objects whose runtime type is
                // exactly GroupVM or DeviceVM are visited.
                if (_vmItem.GetType() == typeof(GroupVM))
                {
                    GroupVM childGroup = _vmItem as GroupVM;
                    childGroup.AddSchedule(s);
                }
                else if (_vmItem.GetType() == typeof(DeviceVM))
                {
                    DeviceVM childProjector = _vmItem as DeviceVM;
                    childProjector.AddSchedule(s);
                }
            }
            RaisePropertyChanged("IsScheduled");
        }
        /// <summary>
        /// Removes the same index from all four lists so schedules and flags stay aligned. A
        /// schedule not held here (index -1) leaves them unchanged but is still removed from every
        /// child.
        /// </summary>
        public void DeleteSchedule(ScheduleVM s)
        {
            int index = ScheduleColle.IndexOf(s);

            if (index >= 0)
            {
                ScheduleColle.RemoveAt(index);
                _model.ScheduleList.RemoveAt(index);

                ScheduleEnableColle.RemoveAt(index);
                _model.ScheduleEnableList.RemoveAt(index);
            }

            foreach (var item in AllItems)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    GroupVM child = item as GroupVM;
                    child.DeleteSchedule(s);
                }
                else if (item.GetType() == typeof(DeviceVM))
                {
                    DeviceVM child = item as DeviceVM;
                    child.DeleteSchedule(s);
                }
            }

            // Incremented on every call, including the recursive calls on nested groups. For
            // example, a group with one subgroup bumps it twice for one deletion.
            s.TaskToken++;
            
            RaisePropertyChanged("IsScheduled");
        }

        public void AddNotifyChildGroup(GroupVM newChild)
        {
            // Each call adds one more subscription, and the Delete methods below remove one.
            newChild.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ChildChanged);
        }
        public void AddNotifyChildProjector(DeviceVM newChild)
        {
            newChild.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ChildChanged);
        }

        public void DeleteNotifyChildGroup(GroupVM delChild)
        {
            // A fresh delegate still unsubscribes, because delegates for the same method and
            // target compare equal.
            delChild.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ChildChanged);
        }
        public void DeleteNotifyChildProjector(DeviceVM delChild)
        {
            delChild.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(ChildChanged);
        }

        public int GetIndexofSchedule(ScheduleVM target)
        {
            return ScheduleColle.IndexOf(target);
        }
        /// <summary>
        /// Returns false for a schedule this group does not hold; otherwise it returns the flag at
        /// the same index in ScheduleEnableColle.
        /// </summary>
        public Boolean IsScheduleEnabled(ScheduleVM target)
        {
            if (GetIndexofSchedule(target) == -1)
                return false;
            else
                return ScheduleEnableColle[GetIndexofSchedule(target)];
        }

        /// <summary>
        /// Requires the schedule to be held here, since an index of -1 makes the indexer throw.
        /// After updating both lists it refreshes IsScheduled across the whole subtree, because
        /// descendants read ancestor flags.
        /// </summary>
        public void SetScheduleEnabled(ScheduleVM target, Boolean value)
        {
            int index = GetIndexofSchedule(target);
            ScheduleEnableColle[index] = value;
            _model.ScheduleEnableList[index] = value;
            UpdateScheduleVisibility();
        }
        /// <summary>
        /// Raises IsScheduled here and then on every descendant, so each one re-runs its getter.
        /// Any child that is not a GroupVM is treated as a DeviceVM.
        /// </summary>
        public void UpdateScheduleVisibility()
        {
            RaisePropertyChanged("IsScheduled");
            foreach (Object item in AllItems)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    (item as GroupVM).UpdateScheduleVisibility();
                }
                else
                {
                    (item as DeviceVM).UpdateScheduleVisibility();
                }
            }
        }
        /// <summary>
        /// Requires the schedule to be held here, since RemoveAt(-1) throws.
        /// </summary>
        public void RemoveScheduleEnabled(ScheduleVM target)
        {
            int index = GetIndexofSchedule(target);
            ScheduleEnableColle.RemoveAt(index);
            _model.ScheduleEnableList.RemoveAt(index);
            RaisePropertyChanged("IsScheduled");
        }
        /// <summary>
        /// Sets the flag for sch on every descendant but not on this group itself. Each nested
        /// group sets its own flag and then recurses.
        /// </summary>
        public void SetAllScheduleEnable(ScheduleVM sch, Boolean value)
        {
            foreach (var _vmItem in _allItems)
            {
                Console.WriteLine(_vmItem.GetType());
                if (_vmItem.GetType() == typeof(GroupVM))
                {
                    (_vmItem as GroupVM).SetScheduleEnabled(sch, value);
                    (_vmItem as GroupVM).SetAllScheduleEnable(sch, value);
                }
                else
                {
                    (_vmItem as DeviceVM).SetScheduleEnabled(sch, value);
                }
            }
           
        }

        /// <summary>
        /// Clears selection on every descendant but leaves this group's own IsSelected unchanged.
        /// </summary>
        public void UnselectedAllItems()
        {
            foreach (Object item in _allItems)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    GroupVM child = item as GroupVM;
                    child.IsSelected = false;
                    child.UnselectedAllItems();
                }
                else if (item.GetType() == typeof(DeviceVM))
                {
                    DeviceVM child = item as DeviceVM;
                    child.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Pre-order list starting with this group; for example, A containing B, and B containing
        /// C, gives [A, B, C].
        /// </summary>
        public List<GroupVM> GetAllSubGroups()
        {
            List<GroupVM> result = new List<GroupVM>();
            result.Add(this);

            foreach(var item in AllItems)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    GroupVM child = item as GroupVM;
                    result.AddRange(child.GetAllSubGroups());
                }
            }


            return result;
        }

        /// <summary>
        /// Descends only into subgroups that currently report an error. Because a group's
        /// IsErrorOccur comes from HasErrors, this still reaches every device that has an error,
        /// and assigning false to a group only notifies bindings.
        /// </summary>
        public void ClearAllErrors()
        {
            foreach (Object item in _allItems)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    if((item as GroupVM).IsErrorOccur)
                    {
                        (item as GroupVM).IsErrorOccur = false;
                        (item as GroupVM).ClearAllErrors();
                    }
                    
                }
                else
                {
                    if((item as DeviceVM).IsErrorOccur)
                    {
                        (item as DeviceVM).IsErrorOccur = false;
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first search that stops at the first device with IsErrorOccur set; an empty group
        /// returns false.
        /// </summary>
        public bool HasErrors()
        {
            bool bFlag = false;

            foreach (Object item in _allItems)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    if ((item as GroupVM).HasErrors())
                    {
                        bFlag = true;
                        break;
                    }
                }
                else
                {
                    if ((item as DeviceVM).IsErrorOccur)
                    {
                        bFlag = true;
                        break;
                    }
                }
            }
            return bFlag;
        }
        /// <summary>
        /// True if me is anywhere in the subtree below this group, not counting the group itself.
        /// </summary>
        public Boolean IsContainsMe(Object me)
        {
            if (_allItems.Contains(me))
                return true;
            else
            {
                foreach (var item in _allItems)
                {
                    if(item.GetType() == typeof(GroupVM))
                    {
                        if ((item as GroupVM).AllItems.Contains(me))
                            return true;

                        if ((item as GroupVM).IsContainsMe(me))
                            return true;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// Walks every nested group under this one and returns false as soon as a group that
        /// contains me has s disabled. Groups off the path to me are searched but never fail the
        /// check, so a group with no subgroups returns true.
        /// </summary>
        public Boolean FindAllGroupsContainsMe(Object me, ScheduleVM s)
        {
            foreach (var _vmItem in _allItems)
            {
                if (_vmItem.GetType() == typeof(GroupVM))
                {
                    if ((_vmItem as GroupVM).IsContainsMe(me))
                    {
                        Console.WriteLine((_vmItem as GroupVM).Name);
                        if (!(_vmItem as GroupVM).IsScheduleEnabled(s))
                            return false;
                    }

                    if (!(_vmItem as GroupVM).FindAllGroupsContainsMe(me, s))
                    {
                        return false;
                    }
                }
            }
          
            return true;
        }

        /// <summary>
        /// Counts leading groups in AllItems and stops at the first non-group. This equals the
        /// total group count only because groups are kept ahead of devices; for example, [G1, G2,
        /// D1] gives 2, the next insert index.
        /// </summary>
        public int GetGroupCount()
        {
            int nCount = 0;

            foreach (Object item in AllItems)
            {
                if (item is GroupVM)
                    nCount++;
                else
                    break;
            }

            return nCount;
        }
       
        public GroupModel GetModel()
        {
            return _model;
        }

        public override string ToString()
        {
            // Count is the number of direct children, groups and devices together.
            string strInfo = string.Format("Name:{0}, Memo:{1}, Count:{2}", Name, Memo, AllItems.Count);
            return strInfo;
        }

        // 모델을 받아서 초기화 해주는 로직

        private void InitViewModel(GroupModel model)
        {
            // Drag expansion starts true here, unlike in the default constructor.
            _isExpanded = true;
            _isDragExpanded = true;

            _model = model;
            // The model's DeviceList is rebuilt below from the child items, so any stored list is
            // discarded first.
            _model.DeviceList.Clear();

            AllItems.Clear();
            DeviceColle.Clear();
            ScheduleColle.Clear();
            ScheduleEnableColle.Clear();
            ErrorColle.Clear();

            // Duplicate schedules are removed, then the enable list is cut to the same length so
            // the two stay index-aligned. For example, 3 schedules with one duplicate leave 2, and
            // the duplicate's own enable entry is dropped. The enable list must be at least as long as the
            // schedule list, or RemoveRange throws.
            RemoveDuplicateEnableEntries(_model.ScheduleList, _model.ScheduleEnableList);
            _model.ScheduleList = _model.ScheduleList.Distinct().ToList();
            _model.ScheduleEnableList.RemoveRange(
                _model.ScheduleList.Count,
                _model.ScheduleEnableList.Count - _model.ScheduleList.Count
            );

            // Model children are converted in order. Groups are inserted at the end of the group
            // block, so AllItems has groups first even if the model list mixes them, while the
            // model list keeps its own order.
            foreach (Object item in _model.AllItems)
            {
                if (item.GetType() == typeof(GroupModel)) // ========== 그룹 제품
                {
                    // Constructing the child runs InitViewModel recursively, so its DeviceColle is
                    // complete before it is copied up here.
                    GroupVM childGroup = new GroupVM(item as GroupModel);

                    int nInsertIndex = GetGroupCount();
                    AllItems.Insert(nInsertIndex, childGroup);

                    childGroup.ParentGroup = this;
                    AddNotifyChildGroup(childGroup);
                    foreach (DeviceVM device in childGroup.DeviceColle)
                    {
                        DeviceColle.Add(device);
                        _model.DeviceList.Add(device.GetModel());
                    }


                }
                else
                {
                    DeviceVM device = new DeviceVM(item as DeviceModel);
                    AllItems.Add(device);

                    device.ParentGroup = this;

                    DeviceColle.Add(device);
                    _model.DeviceList.Add(device.GetModel());

                    AddNotifyChildProjector(device);

                    // Each device's own schedule lists get the same dedupe and trim as this
                    // group's lists above.
                    RemoveDuplicateEnableEntries(device.GetModel().ScheduleList, device.GetModel().ScheduleEnableList);
                    device.GetModel().ScheduleList = device.GetModel().ScheduleList.Distinct().ToList();
                    device.GetModel().ScheduleEnableList.RemoveRange(
                        device.GetModel().ScheduleList.Count,
                        device.GetModel().ScheduleEnableList.Count - device.GetModel().ScheduleList.Count
                    );

                    List<ScheduleModel> alreadyExistedCold = new List<ScheduleModel>();

                    // 자신이 가진 스케줄대로 생성
                    foreach (ScheduleModel schedule in device.GetModel().ScheduleList)
                    {
                        ScheduleVM scd = new ScheduleVM(schedule);
                        // ComeFrom is set only when the device itself owns the schedule. Inherited
                        // copies are swapped for the owner's instance later, by
                        // InitChildScheduleColle.
                        if (schedule.Comefrom == device.GetModel())
                            scd.ComeFrom = device;
                        device.ScheduleColle.Add(scd);
                    }

                    foreach (bool enabled in device.GetModel().ScheduleEnableList)
                    {
                        device.ScheduleEnableColle.Add(enabled);
                    }
                    foreach (ScheduleModel schedule in alreadyExistedCold)
                    {
                        ScheduleVM scd = new ScheduleVM(schedule);
                        scd.ComeFrom = device;

                        device.AddSchedule(scd);
                    }
                }
            }

            // Each schedule model gets a new ScheduleVM, so until InitChildScheduleColle runs, a
            // shared schedule exists as separate view-model objects at each level.
            foreach (ScheduleModel schedule in _model.ScheduleList)
            {
                ScheduleVM scd = new ScheduleVM(schedule);
                if(schedule.Comefrom == _model)
                {
                    scd.ComeFrom = this;
                }
                ScheduleColle.Add(scd);
            }

            // Only schedules this group owns are pushed down. Child copies with the same model are
            // replaced by this instance, so ComeFrom checks in IsScheduled compare the same
            // object.
            foreach (var sch in ScheduleColle)
            {
                if(sch.ComeFrom == this)
                {
                    InitChildScheduleColle(sch);
                }
            }
            
            // Flags are copied after the trim, so they line up with ScheduleColle by index.
            foreach (bool enabled in _model.ScheduleEnableList)
            {
                ScheduleEnableColle.Add(enabled);
            }

            foreach (ErrorProjector err in _model.ErrorList)
            {
                ErrorColle.Add(err);
            }
        }

        /// <summary>
        /// Walks schedules in order, with enableIndex marking where the next kept schedule's flag
        /// sits; a repeat removes the flag there without advancing. Example: schedules [A, B, A]
        /// with flags [t, f, t] leave [t, f]. List.Contains and the caller's Distinct both use
        /// ScheduleModel's Equals, so they agree on what counts as a duplicate.
        /// </summary>
        private static void RemoveDuplicateEnableEntries(IEnumerable<ScheduleModel> schedules, IList<bool> enables)
        {
            List<ScheduleModel> seenSchedules = new List<ScheduleModel>();
            int enableIndex = 0;
            foreach (ScheduleModel schedule in schedules)
            {
                if (seenSchedules.Contains(schedule))
                {
                    if (enableIndex < enables.Count)
                        enables.RemoveAt(enableIndex);
                }
                else
                {
                    seenSchedules.Add(schedule);
                    enableIndex++;
                }
            }
        }

        /// <summary>
        /// Recursively swaps in schvm wherever a descendant holds a ScheduleVM for the same model,
        /// compared by reference, so every level shares one object for that schedule.
        /// </summary>
        public void InitChildScheduleColle(ScheduleVM schvm)
        {
            foreach (var item in AllItems)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    GroupVM group = item as GroupVM;
                    for(int i = 0; i< group.ScheduleColle.Count; i++)
                    {
                        ScheduleVM ss = group.ScheduleColle[i];
                        if(ss.GetModel() == schvm.GetModel())
                        {
                            group.ScheduleColle[i] = schvm;
                        }
                    }                   
                    group.InitChildScheduleColle(schvm);
                }
                else if (item.GetType() == typeof(DeviceVM))
                {
                    DeviceVM device = item as DeviceVM;
                    for (int i = 0; i < device.ScheduleColle.Count; i++)
                    {
                        ScheduleVM ss = device.ScheduleColle[i];
                        if (ss.GetModel() == schvm.GetModel())
                        {
                            device.ScheduleColle[i] = schvm;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds or removes the device here and in every ancestor by climbing ParentGroup. On add, a
        /// level that already has the device is skipped; on remove, a device that is absent is
        /// simply not found.
        /// </summary>
        private void UpdateDeviceList(DeviceVM device, bool isAdd)
        {
            if (isAdd)
            {
                if (!DeviceColle.Contains(device))
                {
                    DeviceColle.Add(device);
                    _model.DeviceList.Add(device.GetModel());
                }
            }
            else
            {

                DeviceColle.Remove(device);
                _model.DeviceList.Remove(device.GetModel());
            }


            if (this.ParentGroup != null)
            {
                this.ParentGroup.UpdateDeviceList(device, isAdd);
            }
        }
        /// <summary>
        /// Rebuilds only the view-model DeviceColle: the devices of each subgroup first, in
        /// AllItems order, then this group's direct devices. The model DeviceList is left as it is.
        /// </summary>
        private void ReloadChildDevice()
        {
            List<GroupVM> groupColle = new List<GroupVM>();
            List<DeviceVM> deviceColle = new List<DeviceVM>();

            foreach (Object item in AllItems)
            {
                if (item.GetType() == typeof(GroupVM))
                {
                    groupColle.Add(item as GroupVM);
                }
                else if (item.GetType() == typeof(DeviceVM))
                {
                    deviceColle.Add(item as DeviceVM);
                }
            }

            DeviceColle.Clear();
            foreach (GroupVM group in groupColle)
            {
                foreach (DeviceVM device in group.DeviceColle)
                {
                    DeviceColle.Add(device);
                }
            }
            foreach (DeviceVM device in deviceColle)
            {
                DeviceColle.Add(device);
            }
        }

        /// <summary>
        /// Requires both the schedule's own Enable and that every group under father containing me
        /// has it enabled. The caller checks this group's own flag separately.
        /// </summary>
        private Boolean IsFatherScheduleEnabled(ScheduleVM s, GroupVM father, Object me)
        {
            if (s.Enable == false)
                return false;
            else if (father.FindAllGroupsContainsMe(me, s) == false)
                return false;
            else
                return true;
        }

        // ===================Custum Event=====================

        private void ChildChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only direct children are handled; events from objects no longer in AllItems are
            // ignored.
            if (AllItems.Contains(sender))
            {
                if (sender.GetType() == typeof(GroupVM))
                {
                    if (e.PropertyName == "IsErrorOccur")
                    {
                        // A child group turning on sets this group's flag, whose notification
                        // reaches this group's parent in turn, so the change climbs the tree. When
                        // a child turns off, this group notifies only if no error remains anywhere
                        // below.
                        if ((sender as GroupVM).IsErrorOccur == true)
                        {
                            IsErrorOccur = true;
                        }
                        else
                        {
                            if (HasErrors() == false)
                            {
                                IsErrorOccur = false;
                            }
                        }
                    }
                }
                else if (sender.GetType() == typeof(DeviceVM))
                {
                    // Either branch re-raises IsErrorOccur. The getter recomputes from HasErrors,
                    // so bindings read the subtree's actual state.
                    if (e.PropertyName == "IsErrorOccur")
                    {
                        if ((sender as DeviceVM).IsErrorOccur == true)
                        {
                            IsErrorOccur = true;
                        }
                        else
                        {
                            IsErrorOccur = false;
                        }
                    }
                }
            }
        }
    }
}
