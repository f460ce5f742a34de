/*
 * Represents one group tag: it wraps a GroupTagModel for ID, name, memo and creation time, and
 * keeps the group's child devices and its schedules with an enabled flag per schedule.
 * ScheduleColle and ScheduleEnableColle mirror the model's ScheduleList and ScheduleEnableList
 * index by index, and adding or deleting a schedule changes all four lists at the same index
 * before forwarding the change to every child device. Device membership is delegated to
 * DeviceVM.AddGroupTag and DeleteGroupTag; these methods do not change ChildDeviceColle
 * themselves. Init fills the schedule collections from the model once, when the object is built.
 */
using System.Collections.ObjectModel;
using System.Linq;
using lanlaLia.Common;
using lanlaLia.Model;

namespace lanlaLia.ViewModel
{
    public class GroupTagVM : ViewModelBase
    {
        private GroupTagModel _model;
        private bool _isChecked;

        public GroupTagVM()
        {
            _model = new GroupTagModel();
            ChildDeviceColle = new ObservableCollection<DeviceVM>();
            ScheduleColle = new ObservableCollection<ScheduleVM>();
            ScheduleEnableColle = new ObservableCollection<bool>();
            // Init needs the empty collections above to exist before it adds the model's schedules
            // to them.
            Init();
        }

        public GroupTagVM(GroupTagModel model)
        {
            _model = model;
            ChildDeviceColle = new ObservableCollection<DeviceVM>();
            ScheduleColle = new ObservableCollection<ScheduleVM>();
            ScheduleEnableColle = new ObservableCollection<bool>();
            Init();
        }

        public string ID
        {
            get { return _model.ID; }
            set
            {
                if (_model.ID != value)
                {
                    _model.ID = value;
                    RaisePropertyChanged("ID");
                }
            }
        }

        public string Name
        {
            get { return _model.Name; }
            set
            {
                if (_model.Name != value)
                {
                    _model.Name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }

        public string Memo
        {
            get { return _model.Memo; }
            set
            {
                if (_model.Memo != value)
                {
                    _model.Memo = value;
                    RaisePropertyChanged("Memo");
                }
            }
        }

        public System.DateTime CreateTime
        {
            get { return _model.CreateTime; }
            set
            {
                if (_model.CreateTime != value)
                {
                    _model.CreateTime = value;
                    RaisePropertyChanged("CreateTime");
                }
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (_isChecked == value) return;
                _isChecked = value;
                RaisePropertyChanged(nameof(IsChecked));
            }
        }

        public ObservableCollection<DeviceVM> ChildDeviceColle { get; set; }

        //ScheduleVM
        public ObservableCollection<ScheduleVM> ScheduleColle { get; set; }
        public ObservableCollection<bool> ScheduleEnableColle { get; set; }

        //method
        public void AddDevice(DeviceVM device)
        {
            // ChildDeviceColle is not touched here; any change to it is left to
            // DeviceVM.AddGroupTag.
            device.AddGroupTag(this);
        }

        public void DeleteDevice(DeviceVM device)
        {
            device.DeleteGroupTag(this);
        }

        public void AddSchedule(ScheduleVM s)
        {

            // Both model lists are created together, so they start out the same length.
            if (_model.ScheduleList == null)
            {
                _model.ScheduleList = new System.Collections.Generic.List<ScheduleModel>();
                _model.ScheduleEnableList = new System.Collections.Generic.List<bool>();
            }
            // The duplicate check guards only the four lists; the loop below still forwards the
            // schedule to every child device even when it was already present.
            if (ScheduleColle.Contains(s) == false)
            {
                ScheduleColle.Add(s);
                _model.ScheduleList.Add(s.GetModel());
                // The enabled flag is copied at the moment of adding; later changes to s.Enable do
                // not reach these lists.
                ScheduleEnableColle.Add(s.Enable);
                _model.ScheduleEnableList.Add(s.Enable);
            }
            foreach (DeviceVM d in ChildDeviceColle)
            {
                d.AddSchedule(s);
            }
        }

        public void DeleteSchedule(ScheduleVM s)
        {
            // Removing the same index from all four lists keeps each flag paired with its
            // schedule; for example deleting the schedule at index 1 of three leaves indices 0 and
            // 1 holding the former 0 and 2.
            int index = ScheduleColle.IndexOf(s);
            if (index >= 0)
            {
                ScheduleColle.RemoveAt(index);
                _model.ScheduleList.RemoveAt(index);
                ScheduleEnableColle.RemoveAt(index);
                _model.ScheduleEnableList.RemoveAt(index);
            }
            // This runs even when the schedule was not in this group.
            foreach (DeviceVM d in ChildDeviceColle)
            {
                d.DeleteSchedule(s);
            }
            // Incremented on every call, whether or not the schedule was found.
            s.TaskToken++;
        }

        public int GetIndexofSchedule(ScheduleVM target)
        {
            return ScheduleColle.IndexOf(target);
        }
        public bool IsScheduleEnabled(ScheduleVM target)
        {
            int index = this.GetIndexofSchedule(target);
            // A schedule that is not in the group counts as disabled.
            if (index == -1) return false;
            else return ScheduleEnableColle[this.GetIndexofSchedule(target)];
        }
        public void SetScheduleEnabled(ScheduleVM target, bool value)
        {
            // The target must be in ScheduleColle: an index of -1 makes the assignments below
            // throw ArgumentOutOfRangeException.
            int index = this.GetIndexofSchedule(target);
            ScheduleEnableColle[index] = value;
            _model.ScheduleEnableList[index] = value;
            SetAllScheduleEnable(target, value);
        }
        public void RemoveScheduleEnabled(ScheduleVM target)
        {
            // Only the flag entries are removed; ScheduleColle and the model's ScheduleList keep
            // the schedule. The target must be present, as in SetScheduleEnabled.
            int index = this.GetIndexofSchedule(target);
            ScheduleEnableColle.RemoveAt(index);
            _model.ScheduleEnableList.RemoveAt(index);
        }

        public void SetAllScheduleEnable(ScheduleVM sch, bool value)
        {
            foreach (DeviceVM dev in ChildDeviceColle)
            {
                dev.SetScheduleEnabled(sch, value);
            }
        }
        public void UpdateChildDeviceColle(ObservableCollection<DeviceVM> newColle)
        {
            // Except compares with default equality and drops duplicates; ToList fixes both
            // differences before any device is added or removed. Example: current {A, B} and new
            // {B, C} give diff1 {A} and diff2 {C}, so A is deleted and C added while B is
            // untouched.
            System.Collections.Generic.List<DeviceVM> diff1 = ChildDeviceColle.Except(newColle).ToList();
            System.Collections.Generic.List<DeviceVM> diff2 = newColle.Except(ChildDeviceColle).ToList();
            foreach (DeviceVM d in diff1)
            {
                DeleteDevice(d);
            }
            foreach (DeviceVM d in diff2)
            {
                AddDevice(d);
            }

        }


        public GroupTagModel GetModel()
        {
            return _model;
        }

        public GroupTagVM Clone()
        {
            // The model is cloned but the collections are shallow copies: the clone shares the
            // same DeviceVM and ScheduleVM instances, and replaces the ScheduleVMs its constructor
            // built in Init.
            GroupTagVM result = new GroupTagVM(this._model.Clone());
            result.ChildDeviceColle = new ObservableCollection<DeviceVM>(this.ChildDeviceColle);
            result.ScheduleColle = new ObservableCollection<ScheduleVM>(this.ScheduleColle);
            result.ScheduleEnableColle = new ObservableCollection<bool>(this.ScheduleEnableColle);
            return result;
        }

        private void Init()
        {
            if (_model.ScheduleList !=null)
            {
                foreach (ScheduleModel s in _model.ScheduleList)
                {
                    ScheduleVM VM = new ScheduleVM(s);
                    // Each rebuilt schedule records this group as its owner through ComeFrom.
                    VM.ComeFrom = this;
                    ScheduleColle.Add(VM);
                }
            }
                
            if (_model.ScheduleEnableList!= null)
            {
                // The flags are copied as stored, without checking that their count matches
                // ScheduleList.
                foreach (bool b in _model.ScheduleEnableList)
                {
                    ScheduleEnableColle.Add(b);
                }
            }

        }

    }
}
