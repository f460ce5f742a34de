using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Smart calibration (Active Focus, Active Color Uniformity, camera auto-tune) of the checked
    /// devices, and its history.
    /// </summary>
    public class SmartCalibrationControlVM : ViewModelBase
    {
        private ObservableCollection<SmartCalibrationDeviceVM> _deviceColle = new ObservableCollection<SmartCalibrationDeviceVM>();
        private CommandBase _cmdAF;
        private CommandBase _cmdAFInstruction;
        private CommandBase _cmdACU;
        private CommandBase _cmdACUInstruction;
        private CommandBase _cmdCA;
        private CommandBase _cmdCAInstruction;
        private CommandBase _cmdHistory;

        public Window OwnWindow { get; set; }

        public ObservableCollection<SmartCalibrationDeviceVM> DeviceColle
        {
            get { return _deviceColle; }
            set { _deviceColle = value; RaisePropertyChanged("DeviceColle"); }
        }

        public CommandBase CmdAF { get { return _cmdAF ?? (_cmdAF = new CommandBase(x => ExecuteCommand("CmdAF"), null)); } }
        public CommandBase CmdAFInstruction { get { return _cmdAFInstruction ?? (_cmdAFInstruction = new CommandBase(x => ExecuteCommand("CmdAFInstruction"), null)); } }
        public CommandBase CmdACU { get { return _cmdACU ?? (_cmdACU = new CommandBase(x => ExecuteCommand("CmdACU"), null)); } }
        public CommandBase CmdACUInstruction { get { return _cmdACUInstruction ?? (_cmdACUInstruction = new CommandBase(x => ExecuteCommand("CmdACUInstruction"), null)); } }
        public CommandBase CmdCA { get { return _cmdCA ?? (_cmdCA = new CommandBase(x => ExecuteCommand("CmdCA"), null)); } }
        public CommandBase CmdCAInstruction { get { return _cmdCAInstruction ?? (_cmdCAInstruction = new CommandBase(x => ExecuteCommand("CmdCAInstruction"), null)); } }
        public CommandBase CmdHistory { get { return _cmdHistory ?? (_cmdHistory = new CommandBase(x => ExecuteCommand("CmdHistory"), null)); } }
        public Func<string, SmartCalibrationControlVM, bool> CommandAction { get; set; }

        private void ExecuteCommand(string cmdKey)
        {
            CommandAction?.Invoke(cmdKey, this);
        }

        /// <summary>
        /// One row per device; the rows' own commands (picture, AF result, ACU reset, password
        /// retry) are handled here.
        /// </summary>
        public void SetDeviceList(List<DeviceVM> deviceList)
        {
            var colle = new ObservableCollection<SmartCalibrationDeviceVM>();
            foreach (DeviceVM device in deviceList)
            {
                var vm = new SmartCalibrationDeviceVM(device);
                vm.CommandAction = On_Device_CommandAction;
                vm.IsCheckedChanged += On_Device_IsCheckedChanged;
                colle.Add(vm);
            }
            DeviceColle = colle;
        }

        private bool On_Device_CommandAction(string cmdKey, SmartCalibrationDeviceVM sender)
        {
            switch (cmdKey)
            {
                case "CmdTakCurrentPicture":
                    TakePictureDialog takeDlg = new TakePictureDialog(sender);
                    takeDlg.Owner = OwnWindow;
                    takeDlg.ShowDialog();
                    break;
                case "CmdShowAFResultPicture":
                    ActiveFocusResultPictureDialog resultDlg = new ActiveFocusResultPictureDialog(sender);
                    resultDlg.Owner = OwnWindow;
                    resultDlg.ShowDialog();
                    break;
                case "CmdACUReset":
                    string question = (string)Application.Current.FindResource("str_AreYouSureYouWantToResetACU");
                    if (MessageDialog.Show((string)Application.Current.FindResource("str_ActiveColorUniformity"), question, true, OwnWindow) == true)
                    {
                        sender.StartResetActiveColorUniformity();
                    }
                    break;
                case "CmdRetryWebpagePassword":
                    Task.Run(() => sender.CheckSupportState());
                    break;
            }
            return true;
        }

        /// <summary>
        /// Nothing more to keep: the checked devices are read from DeviceColle when a job starts.
        /// </summary>
        private void On_Device_IsCheckedChanged(SmartCalibrationDeviceVM sender, bool changedState)
        {
        }

        private List<SmartCalibrationDeviceVM> GetCheckedDevices()
        {
            return DeviceColle.Where(x => x.IsChecked).ToList();
        }

        public void StartActiveFocus()
        {
            foreach (SmartCalibrationDeviceVM device in GetCheckedDevices())
            {
                device.StartActiveFocus();
            }
        }

        public void StartCameraAutoTune()
        {
            foreach (SmartCalibrationDeviceVM device in GetCheckedDevices())
            {
                device.StartCameraAutoTune();
            }
        }

        /// <summary>
        /// Asks for the target point (a 9 x 7 grid) and runs ACU on the checked devices.
        /// </summary>
        public void ShowACUSelectPointDialog()
        {
            List<SmartCalibrationDeviceVM> devices = GetCheckedDevices();
            if (devices.Count == 0)
                return;
            ACUSelectPointDialog dlg = new ACUSelectPointDialog();
            dlg.Owner = OwnWindow;
            if (dlg.ShowDialog() == true)
            {
                int x = (int)dlg.SelectedPoint.X;
                int y = (int)dlg.SelectedPoint.Y;
                foreach (SmartCalibrationDeviceVM device in devices)
                {
                    device.StartActiveColorUniformity(x, y);
                }
            }
        }

        public void ShowHistoryDialog()
        {
            SmartCalibrationHistoryDialog dlg = new SmartCalibrationHistoryDialog(this);
            dlg.Owner = OwnWindow;
            dlg.ShowDialog();
        }

        /// <summary>
        /// The logs, newest first.
        /// </summary>
        public ObservableCollection<SmartCalibrationLogVM> GetLogCollection()
        {
            var colle = new ObservableCollection<SmartCalibrationLogVM>();
            foreach (SmartCalibrationLogModel model in SmartCalibrationFileHelper.Instance.GetLogList().OrderByDescending(x => x.StartTime))
            {
                var vm = new SmartCalibrationLogVM(model);
                vm.LoadLogData();
                colle.Add(vm);
            }
            return colle;
        }

        public void ClearHistory()
        {
            SmartCalibrationFileHelper.Instance.ClearAll();
        }
    }
}
