using lanlaLia.Common;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Data context of OChubControlDialog: the device behind an OC hub port, its input sources,
    /// its console log and the OC hub custom commands.
    /// </summary>
    public class OCHubControlVM : ViewModelBase
    {
        private readonly OCHubSubDeviceVM _subDevice;
        private CommandBase _cmdClose;
        private CommandBase _cmdLogClear;
        private CommandBase _cmdShowCustomCommandList;

        public OCHubControlVM(OCHubSubDeviceVM subDevice, object owner)
        {
            _subDevice = subDevice;
            InputSourceColle = new ObservableCollection<InputSourceEnum>(InputSourceEnumerator.CreateInputSourceHeaderList());
            CustomCommandColle = new ObservableCollection<CustomCommandVM>();
            var list = SettingsManager.Instance.GetOCHubCustomCommandList();
            if (list != null)
            {
                foreach (var model in list.Items)
                {
                    CustomCommandColle.Add(new CustomCommandVM(model) { CommandAction = On_CustomCommand_CommandAction });
                }
            }
        }

        public OCHubSubDeviceVM SubDevice { get { return _subDevice; } }
        /// <summary>
        /// The OC hub itself (the device the sub-device hangs on).
        /// </summary>
        public DeviceVM OCHubDevice { get { return _subDevice.ParentDevice; } }
        public ObservableCollection<InputSourceEnum> InputSourceColle { get; private set; }
        public ObservableCollection<CustomCommandVM> CustomCommandColle { get; private set; }

        public CommandBase CmdClose { get { return _cmdClose ?? (_cmdClose = new CommandBase(x => CommandAction?.Invoke("CmdClose", this), null)); } }
        public CommandBase CmdLogClear { get { return _cmdLogClear ?? (_cmdLogClear = new CommandBase(x => CommandAction?.Invoke("CmdLogClear", this), null)); } }
        public CommandBase CmdShowCustomCommandList { get { return _cmdShowCustomCommandList ?? (_cmdShowCustomCommandList = new CommandBase(x => CommandAction?.Invoke("CmdShowCustomCommandList", this), null)); } }
        public Func<string, OCHubControlVM, bool> CommandAction { get; set; }

        /// <summary>
        /// Starts polling the sub-device through the hub; isFirst also connects the hub first.
        /// </summary>
        public void StartMonitorSubDevice(bool isFirst)
        {
            if (isFirst && OCHubDevice.IsJsonRpcConnected != true)
            {
                OCHubDevice.ConnectJsonRpcAsync(DeviceVM.DefaultJsonRPCHotLine).Wait();
            }
            OCHubDevice.StartMonitorSubDevice();
        }

        public void StopMonitorSubDevice()
        {
            OCHubDevice.StopMonitorSubDevice();
        }

        public void ClearConsoleLog()
        {
            _subDevice.ConsoleLog?.ClearLog();
        }

        /// <summary>
        /// A custom command's click sends its text to the sub-device.
        /// </summary>
        private bool On_CustomCommand_CommandAction(string cmdKey, string cmdParam, CustomCommandVM sender)
        {
            if (cmdKey == "CmdClick")
            {
                _subDevice.SendCommand(sender.CommandText);
            }
            return true;
        }

        /// <summary>
        /// As MainVM.ShowCustomCommandListDialog does for the general list: the dialog edits
        /// copies of the hub's commands, then empty rows up to CustomCommandListModel.DefaultCount.
        /// OK saves the rows that are filled in and shows them as the hub's buttons.
        /// </summary>
        public void ShowCustomCommandListDialog(Window owner)
        {
            var rows = new ObservableCollection<CustomCommandVM>(CustomCommandColle.Select(x => x.Clone()));
            while (rows.Count < CustomCommandListModel.DefaultCount)
            {
                rows.Add(new CustomCommandVM());
            }
            CustomCommandListDialog dlg = new CustomCommandListDialog(rows);
            dlg.Owner = owner;
            if (dlg.ShowDialog() == true)
            {
                CustomCommandListModel model = new CustomCommandListModel();
                foreach (CustomCommandVM vm in rows.Where(x => !string.IsNullOrEmpty(x.Name) || !string.IsNullOrEmpty(x.CommandText)))
                {
                    model.Items.Add(vm.GetModel());
                }
                model.LastUpdateTime = DateTime.Now;
                model.LastUpdateUTCTime = DateTime.UtcNow;
                SettingsManager.Instance.SaveOCHubCustomCommandList(model);
                CustomCommandColle.Clear();
                foreach (CustomCommandModel item in model.Items)
                {
                    CustomCommandColle.Add(new CustomCommandVM(item) { CommandAction = On_CustomCommand_CommandAction });
                }
            }
        }
    }
}
