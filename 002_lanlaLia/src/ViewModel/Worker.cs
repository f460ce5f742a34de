using lanlaLia.Interface;
using lanlaLia.Model;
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
                if (string.IsNullOrEmpty(cmd.CommandType) || cmd.CommandType == ScheduleVM.CommandType.None.ToString())
                    continue;
                if (!isFirst)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, _schedule.CommandInterval)));
                }
                isFirst = false;
                SingletonCmd.Instance.BroadcastMsg($"{_ipAddress} {_device.Name} <{cmdFrom}> [{_schedule.Title}]:{cmd.CommandType} {cmd.CommandParameter}");
                Send(cmd, cmdFrom);
            }
        }

        private void Send(ScheduleCommandData cmd, string cmdFrom)
        {
            var devices = new ObservableCollection<DeviceVM>() { _device };
            if (cmd.IsOCHubRS232Command)
            {
                _device.SendSubDeviceRS232RawCommand(cmd.CommandType).Wait();
                return;
            }
            if (cmd.IsCustomCommand)
            {
                SingletonCmd.Instance.SendCommandSingle(cmd.CommandType, _device, cmdFrom);
                return;
            }
            bool isOn = cmd.CommandParameter == "1";
            switch (ScheduleVM.Convert2CommandType(cmd.CommandType))
            {
                case ScheduleVM.CommandType.Power:
                    Task.WaitAll(SingletonCmd.Instance.SendPowerCommand(isOn ? StateEnum.PowerStates.On : StateEnum.PowerStates.Off, devices, cmdFrom).ToArray());
                    break;
                case ScheduleVM.CommandType.Mute:
                    Task.WaitAll(SingletonCmd.Instance.SendMuteCommand(isOn ? StateEnum.MuteStates.AmuteOn : StateEnum.MuteStates.AmuteOff, devices, cmdFrom).ToArray());
                    break;
                case ScheduleVM.CommandType.AVMute:
                    Task.WaitAll(SingletonCmd.Instance.SendMuteCommand(isOn ? StateEnum.MuteStates.AVmuteOn : StateEnum.MuteStates.AVmuteOff, devices, cmdFrom).ToArray());
                    break;
                case ScheduleVM.CommandType.InputSource:
                    SingletonCmd.Instance.SendCommandSingle("~0012 " + cmd.CommandParameter, _device, cmdFrom);
                    break;
                case ScheduleVM.CommandType.Preset:
                    SingletonCmd.Instance.SendSwitchPresetCommandSingle(cmd.CommandParameter, _device, cmdFrom);
                    break;
                case ScheduleVM.CommandType.Custom:
                    SingletonCmd.Instance.SendCommandSingle(cmd.CommandParameter, _device, cmdFrom);
                    break;
            }
        }
    }
}
