using lanlaLia.Common;
using System;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Data context of ViosoDevicePropertyDialog: the name and memo of a VIOSO device, edited on a
    /// copy and written back by Save.
    /// </summary>
    public class ViosoDevicePropertyVM : ViewModelBase
    {
        private readonly ViosoDeviceVM _device;
        private string _name;
        private string _memo;
        private CommandBase _cmdSave;
        private CommandBase _cmdCancel;

        public ViosoDevicePropertyVM(ViosoDeviceVM device)
        {
            _device = device;
            _name = device.Name;
            _memo = device.Memo;
        }

        public string Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; RaisePropertyChanged("Name"); } }
        }
        public string Memo
        {
            get { return _memo; }
            set { if (_memo != value) { _memo = value; RaisePropertyChanged("Memo"); } }
        }
        public string IpAddress { get { return _device.IpAddress; } }
        public string MacAddressText { get { return _device.MacAddressText; } }

        public CommandBase CmdSave { get { return _cmdSave ?? (_cmdSave = new CommandBase(x => CommandAction?.Invoke("CmdSave", this), null)); } }
        public CommandBase CmdCancel { get { return _cmdCancel ?? (_cmdCancel = new CommandBase(x => CommandAction?.Invoke("CmdCancel", this), null)); } }
        public Func<string, ViosoDevicePropertyVM, bool> CommandAction { get; set; }

        public void Save()
        {
            _device.Name = Name;
            _device.Memo = Memo;
            GlobalControlSave();
        }

        public void Cancel()
        {
            _name = _device.Name;
            _memo = _device.Memo;
        }

        private static void GlobalControlSave()
        {
            Tool.GlobalControl.MainViewModel.SaveSetting();
        }
    }
}
