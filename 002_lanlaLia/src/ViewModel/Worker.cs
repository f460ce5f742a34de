using lanlaLia.Enums;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Runs the commands of one schedule on one device when the schedule fires (DeviceVM keeps
    /// one Worker per running schedule): the commands in their order, CommandInterval seconds
    /// apart.
    /// </summary>
    public class Worker
    {
        private readonly ScheduleVM _schedule;
        private readonly string _ipAddress;
        private readonly int _status;
        private readonly DeviceVM _device;

        public Worker(ScheduleVM schedule, string ipAddress, int status, DeviceVM device)
        {
            _schedule = schedule;
            _ipAddress = ipAddress;
            _status = status;
            _device = device;
        }

        public void DoWork()
        {
            var commands = _schedule.GetModel().CommandList;
            if (commands == null)
                return;
            string cmdFrom = CommandFromEnumerator.TypeEnum.Schedule.ToString();
            bool isFirst = true;
            foreach (ScheduleCommandData cmd in commands.OrderBy(x => x.CommandIndex).ToList())
            {
                // A custom or OC hub RS232 slot sends its text (an entry picked from the OC hub list
                // is stored with type None), any other slot its predefined type.
                if ((cmd.IsCustomCommand || cmd.IsOCHubRS232Command) ? string.IsNullOrEmpty(cmd.CommandStr)
                    : (string.IsNullOrEmpty(cmd.CommandType) || cmd.CommandType == ScheduleVM.CommandType.None.ToString()))
                    continue;
                if (!isFirst)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, _schedule.CommandInterval)));
                }
                isFirst = false;
                SingletonCmd.Instance.BroadcastMsg($"{_ipAddress} {_device.Name} <{cmdFrom}> [{_schedule.Title}]:{cmd.CommandType} {cmd.CommandParameter}");
                DateTime sendTime = DateTime.Now;
                bool? result = Send(cmd, cmdFrom);
                InsertHistory(cmd, sendTime, result);
            }
        }

        /// <summary>
        /// Returns whether the device took the command: null when no reply came (an RS232 hub
        /// command without an answer).
        /// </summary>
        private bool? Send(ScheduleCommandData cmd, string cmdFrom)
        {
            var devices = new ObservableCollection<DeviceVM>() { _device };
            if (cmd.IsOCHubRS232Command)
            {
                JsonRpcResponseModel resp = _device.SendSubDeviceRS232RawCommand(cmd.CommandStr).Result;
                return resp == null ? null : resp.Code == JsonRpcEnumConnectionCode.Success;
            }
            if (cmd.IsCustomCommand)
            {
                return SingletonCmd.Instance.SendCommandSingle(cmd.CommandStr, _device, cmdFrom);
            }
            bool isOn = cmd.CommandParameter == "1";
            switch (ScheduleVM.Convert2CommandType(cmd.CommandType))
            {
                case ScheduleVM.CommandType.Power:
                    return SingletonCmd.Instance.SendPowerCommand(isOn ? StateEnum.PowerStates.On : StateEnum.PowerStates.Off, devices, cmdFrom).All(t => t.Result);
                case ScheduleVM.CommandType.Mute:
                    return SingletonCmd.Instance.SendMuteCommand(isOn ? StateEnum.MuteStates.AmuteOn : StateEnum.MuteStates.AmuteOff, devices, cmdFrom).All(t => t.Result);
                case ScheduleVM.CommandType.AVMute:
                    return SingletonCmd.Instance.SendMuteCommand(isOn ? StateEnum.MuteStates.AVmuteOn : StateEnum.MuteStates.AVmuteOff, devices, cmdFrom).All(t => t.Result);
                case ScheduleVM.CommandType.InputSource:
                    return SingletonCmd.Instance.SendCommandSingle("~0012 " + cmd.CommandParameter, _device, cmdFrom);
                case ScheduleVM.CommandType.Preset:
                    return SingletonCmd.Instance.SendSwitchPresetCommandSingle(cmd.CommandParameter, _device, cmdFrom);
                case ScheduleVM.CommandType.Custom:
                    return SingletonCmd.Instance.SendCommandSingle(cmd.CommandParameter, _device, cmdFrom);
            }
            return false;
        }

        /// <summary>
        /// One schedule history entry per command sent; the kinds the history names (power, mute,
        /// AV mute, input) are shown by name, the others by the command text.
        /// </summary>
        private void InsertHistory(ScheduleCommandData cmd, DateTime sendTime, bool? result)
        {
            bool isOn = cmd.CommandParameter == "1";
            DeviceCommandKindEnum kind = DeviceCommandKindEnum.Unknown;
            switch (ScheduleVM.Convert2CommandType(cmd.CommandType))
            {
                case ScheduleVM.CommandType.Power:
                    kind = isOn ? DeviceCommandKindEnum.PowerON : DeviceCommandKindEnum.PowerOFF;
                    break;
                case ScheduleVM.CommandType.Mute:
                    kind = isOn ? DeviceCommandKindEnum.MuteON : DeviceCommandKindEnum.MuteOFF;
                    break;
                case ScheduleVM.CommandType.AVMute:
                    kind = isOn ? DeviceCommandKindEnum.AVMuteON : DeviceCommandKindEnum.AVMuteOFF;
                    break;
                case ScheduleVM.CommandType.InputSource:
                    kind = DeviceCommandKindEnum.InputSource;
                    break;
            }
            HistoryManager.ScheduleCommandHistory.InsertHistory(new ScheduleCommandHistoryModel()
            {
                ScheduleName = _schedule.Title,
                DeviceName = _device.Name,
                IP = _device.IpAddress,
                DeviceType = _device.DeviceType,
                CommandKind = kind,
                RawCommand = (cmd.IsCustomCommand || cmd.IsOCHubRS232Command) ? cmd.CommandStr : $"{cmd.CommandType} {cmd.CommandParameter}",
                CommandParam = cmd.CommandParameter,
                IsSuccess = result == true,
                IsFail = result == false,
                IsTimeout = result == null,
                SendTime = sendTime,
                ResponseTime = DateTime.Now,
                CreatorName = AccountManager.Instance.CurrentAccount.Username
            });
        }
    }
}
