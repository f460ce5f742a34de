/*
 * Turns a pair of delegates into a bindable bool: reading Val calls the getter, and setting it
 * calls the setter and then raises a change notification, so the value is stored elsewhere.
 */
using System;
using Mivatix.Utility.View.ViewModel;

namespace OMSGateway.View.ViewModel
{
    public class DeviceSettingVM : BaseVM
    {
        private Func<bool> _Get { get; set; }
        private Action<bool> _Set { get; set; }

        internal DeviceSettingVM(Func<bool> getFunc, Action<bool> _SetFunc)
        {
            _Get = getFunc;
            _Set = _SetFunc;
        }

        public bool Val
        {
            get
            {
                return _Get();
            }
            set
            {
                _Set(value);
                OnPropertyChange(nameof(Val));
            }
        }
    }
}
