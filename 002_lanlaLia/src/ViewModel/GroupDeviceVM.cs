/*
 * Pairs a device with a group tag and a checked flag, as one row of a device-to-group selection
 * list. The constructor copies the tag's ID and Name into fields of its own, so those two values
 * are a snapshot: renaming the tag later does not change them, while OrigGroupTag still points at
 * the same tag object. The setters raise a notice only when the value actually changes.
 */
using lanlaLia.Common;

namespace lanlaLia.ViewModel
{
    public class GroupDeviceVM : ViewModelBase
    {
        private bool _isChecked;
        private DeviceVM _origDevice;
        private GroupTagVM _origGroupTag;
        private string _groupTagID;
        private string _groupTagName;

        public GroupDeviceVM() { }
        
        public GroupDeviceVM(GroupTagVM gTag, DeviceVM origDevice)
        {
            _origGroupTag = gTag;
            // A null tag leaves ID and name null rather than throwing.
            _groupTagID = gTag?.ID;
            _groupTagName = gTag?.Name;
            _origDevice = origDevice;
        }

        public string GroupTagID
        {
            get { return _groupTagID; }
            set
            {
                if (_groupTagID != value)
                {
                    _groupTagID = value;
                    RaisePropertyChanged("GroupTagID");
                }
            }
        }

        public string GroupTagName
        {
            get { return _groupTagName; }
            set
            {
                if (_groupTagName != value)
                {
                    _groupTagName = value;
                    RaisePropertyChanged("GroupTagName");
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

        public DeviceVM OrigDevice
        {
            get
            {
                return _origDevice;
            }
            set
            {
                if (_origDevice == value) return;
                _origDevice = value;
                RaisePropertyChanged(nameof(OrigDevice));
            }
        }

        public GroupTagVM OrigGroupTag
        {
            get
            {
                return _origGroupTag;
            }
            set
            {
                if (_origGroupTag == value) return;
                _origGroupTag = value;
                RaisePropertyChanged(nameof(OrigGroupTag));
            }
        }
    }
}
