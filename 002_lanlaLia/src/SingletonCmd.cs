/*
 * Sends control commands to networked display devices and reports each exchange to a shared log
 * and the on-screen console. A single lazily created instance sets up the Serilog logger and
 * prunes old log files the first time it is requested. The list-level methods start one Task per
 * device and route PJLink devices to their own calls. All other devices go to a per-device
 * "Single" method. Those methods pause the device's monitor, check it is still alive, send the
 * command and judge the reply by searching it for a marker ("P" or "OK"). They then log and record
 * the result and restart the monitor, whether the exchange succeeded or threw.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using lanlaLia.ViewModel;
using lanlaLia.Tool;
using System.Collections.Concurrent;
using Serilog;
using lanlaLia.Interface;
using static lanlaLia.UIClass.CulturesHelper;
using lanlaLia.UIClass;
using lanlaLia.View;
using lanlaLia.Model;

namespace lanlaLia
{
    /// <summary>
    /// Holds no per-instance state; every method works only on the DeviceVM passed in, plus the
    /// static log file name.
    /// </summary>
    public sealed class SingletonCmd
    {
        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        static SingletonCmd _classInstance = null;
        /// <summary>
        /// Guards the whole Instance getter, so logger setup and log pruning run at most once even
        /// when several threads ask for the instance together.
        /// </summary>
        static readonly object _threadSafetyLock = new object();
        /// <summary>
        /// Name of the current run's log file, relative to the logs folder; stays empty until
        /// Instance is first read.
        /// </summary>
        static string _filename = "";

        /// <summary>
        /// Private so that Instance is the only way to obtain the object.
        /// </summary>
        private SingletonCmd()
        {
        }

        public static SingletonCmd Instance
        {
            get
            {
                // The lock is taken on every read, not only the first, so each caller pays for it.
                lock (_threadSafetyLock)
                {
                    if (_classInstance == null)
                    {
                        string myPath = Path.Combine(WorkingDirectoryHelper.Instance.GetRootDataDirectory(), "logs");

                        // Using UTC ticks gives each process start its own file name, for example
                        // ".log-638000000000000000.txt".
                        var tsnow = DateTimeOffset.Now.UtcTicks.ToString();
                        _filename = ".log-"+ tsnow +".txt";

                        // Replaces the global Serilog logger, so anything that logged through
                        // Serilog.Log before this point went to the previous logger. Both sinks
                        // print only the message and exception. The file sink caps a file at 1 GiB
                        // (1024*1024*1024 bytes) and keeps at most 31 files.
                        Serilog.Log.Logger = new LoggerConfiguration()
                            .MinimumLevel.Debug()
                            .WriteTo.Console(outputTemplate: "{Message:lj}{NewLine}{Exception}")
                            .WriteTo.File(Path.Combine(myPath, _filename), fileSizeLimitBytes: 1024 * 1024 * 1024, outputTemplate: "{Message:lj}{NewLine}{Exception}", retainedFileCountLimit: 31)
                            .CreateLogger();

                        // Enumerates every file in the logs folder, not only files matching the
                        // ".log-" pattern.
                        DirectoryInfo directory = new DirectoryInfo(myPath);
                        foreach (FileInfo f in directory.GetFiles())
                        {
                            // Files last accessed more than 7 days before now are deleted; the
                            // file just configured above is new, so it is not affected.
                            if (f.LastAccessTime < DateTime.Now.AddDays(-7))
                            {
                                f.Delete();
                            }
                        }

                        _classInstance = new SingletonCmd();
                    }
                    return _classInstance;
                }
            }
        }
        /// <summary>
        /// Rebuilds the logs folder path on each call and joins it with the current file name.
        /// Before Instance has been read, _filename is empty and Path.Combine returns just the
        /// folder path.
        /// </summary>
        public string filename()
        {
            string myPath = Path.Combine(WorkingDirectoryHelper.Instance.GetRootDataDirectory(), "logs");
            return Path.Combine(myPath, _filename);
        }

        /// <summary>
        /// The single reporting point used by every method below: each message is timestamped,
        /// written to Serilog at Information level and posted to the console view.
        /// </summary>
        public void BroadcastMsg(string str)
        {
            string timestamp = GetLocalDateTimeFormat(DateTime.Now);

            // The string is passed to Serilog as its message template, and the file and console
            // sinks print it as-is through the {Message:lj} template.
            string b = "[" + timestamp + "] " + str;
            Serilog.Log.Logger.Information(b);

            // Listeners registered under "ConsoleWriteKey" receive the same timestamped text that
            // was logged.
            NotificationCenter.Notify("ConsoleWriteKey", b);
        }

        //open one screen, or macrocaster mode
        public bool SendCommandSingle(string cmd, DeviceVM p, string cmd_type)
        {
            // Every log line for this device starts with "<ip> <name> <cmd_type>", which lets
            // interleaved output from parallel tasks be told apart.
            string prefix = p.IpAddress + " " + p.Name + " <" + cmd_type + ">";
            bool rtn = false;

            // A NotConnected device is rejected before the monitor is touched, so no StartMonitor
            // call is needed on this path.
            if (p.Status == (int)ProjectorState.NotConnected)
            {
                string v = Application.Current.FindResource("str_ErrorNotConnected") as string;

                BroadcastMsg(prefix + " " + "NO-SEND " + cmd+" "+v);
                return rtn;
            }

            {
                // The monitor is stopped, then given 100 ms, before the command is sent.
                // StartMonitor(false) below runs after both the try and the catch, so the monitor
                // is resumed whether the send succeeded or threw.
                p.StopMonitor();
                System.Threading.Thread.Sleep(100);
                try
                {
                    // Throwing here sends control to the catch block, which reports the device as
                    // not connected instead of sending.
                    if (!p.MonitorAlive()) throw new InvalidOperationException("open telnet port failed");
                    BroadcastMsg(prefix + " " + "SEND " + cmd);

                    // Ticks
                    DateTime startDatetime = DateTime.Now;
                    string response = "";
                    // Commands containing "122 1" anywhere are read back through the raw telnet
                    // reader; every other command goes through DeviceVM.SendCommand.
                    if (cmd.IndexOf("122 1") >= 0)
                    {
                        response = p.ReadTelnetRawResponse(cmd);
                    }
                    else
                    {
                        response = p.SendCommand(cmd, cmd_type);
                    }
                    DateTime endDatetime = DateTime.Now;
                    // Success means the reply contains a capital "P" anywhere. For example, "P"
                    // gives true and "F" gives false.
                    if (response.IndexOf("P") >= 0) rtn = true;  // P
                    // Only the two exact "~0000" commands change local state, and only when the
                    // reply was accepted. DT_FreezeUI is set 30 seconds ahead and Status is set
                    // without waiting for the device to report.
                    if (cmd == "~0000 1" || cmd == "~0000 0")
                    {
                        if (rtn)
                        {
                            p.DT_FreezeUI = DateTime.Now.AddSeconds(30);
                            if(cmd == "~0000 1") p.Status = (int)ProjectorState.StandBy;
                            else p.Status = (int)ProjectorState.On;
                        }
                    }
                    // For input-source commands, the text after "~0012 " is converted back to a
                    // source name on success. For example, "~0012 5" passes "5" to
                    // ConvertWriteNumber. On failure, SwitchInputSource is called instead.
                    if (cmd.Contains("~0012 "))
                    {
                        if (rtn == true)
                        {
                            string source = cmd.Replace("~0012 ", "");
                            p.SetInputSource(InputSourceEnumerator.GetString(InputSourceEnumerator.ConvertWriteNumber(source)));
                        }
                        else
                        {
                            p.SwitchInputSource();
                        }
                    }

                    BroadcastMsg(prefix + " " + "RECV " + response);
                    p.AddHistory(response);

                    // The history acknowledgement has three states. An empty reply gives null (no
                    // answer). A reply containing "OK" in any case gives true. Anything else
                    // copies rtn, so "OK1" gives ack true while the method still returns false
                    // because it has no "P".
                    bool? ack;
                    if (response == "") ack = null; 
                    else if (response.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) >= 0) ack = true;
                    else ack = rtn;
                    HistoryManager.InsertHistory(cmd_type, p, cmd, startDatetime, endDatetime, ack);

                }
                catch (Exception e)
                {
                    // The exception text goes only to the process console; the shared log gets the
                    // localized not-connected message.
                    Console.WriteLine("SendCommand exception: {0}", e.Message);

                    var notconnected = Application.Current.FindResource("str_ErrorNotConnected") as string;

                    BroadcastMsg(prefix + " " + notconnected);
                }

                p.StartMonitor(false);
                return rtn;
            }
        }



        /// <summary>
        /// Only devices with IsChecked set are switched; the calls run one after another on the
        /// caller's thread.
        /// </summary>
        public void SwtichingInputSource(ObservableCollection<DeviceVM> pjlist)
        {
            foreach (DeviceVM p in pjlist)
            {
                if (p.IsChecked)
                {
                    p.SwitchInputSource();
                }
            }
        }

        //open mulitple screens
        public List<Task<bool>> SendCommand(string cmd, ObservableCollection<DeviceVM> pjlist, string cmd_type)
        {
            // count only records whether the list was empty; the loop does not filter by IsChecked
            // or status.
            int count = 0;
            List<Task<bool>> tl = new List<Task<bool>>();
            foreach (DeviceVM p in pjlist)
            {
                count++;

                // Each device gets its own Task, so replies can arrive in any order. The caller
                // decides whether to await the returned list.
                Task<bool> t = Task.Run(() =>
                {
                    bool rtn = false;
                    // PJLink devices skip the monitor pause, the connection check and the history
                    // record. Success is judged only by "OK" in the reply.
                    if(p.IsUsePJLink == true)
                    {
                        string prefix = p.IpAddress + " " + p.Name + " <" + cmd_type + ">";
                        BroadcastMsg(prefix + " " + "SEND " + cmd);

                        string response = p.SendCommand(cmd, cmd_type);

                        if (response.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            rtn = true;
                        }
                    }
                    else
                    {
                        rtn = SendCommandSingle(cmd, p, cmd_type);
                    }

                    return rtn;
                });
                tl.Add(t);
            }

            // With an empty list, the localized warning is logged and shown in a dialog, and an
            // empty task list is returned.
            if (count == 0)
            {
                var v = Application.Current.FindResource("str_ErrorNoProjector") as string;
                BroadcastMsg(v);
                MessageDialog.Show(v);
            }
            return tl;
        }

        /// <summary>
        /// send Mute button command ( Can Expension)
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="pjlist"></param>
        /// <param name="cmd_type"></param>
        /// <returns></returns>
        public List<Task<bool>> SendMuteCommand(StateEnum.MuteStates cmd, ObservableCollection<DeviceVM> pjlist, string cmd_type)
        {
            // Fans out like SendCommand, but chooses among three send paths per device.
            int count = 0;
            List<Task<bool>> tl = new List<Task<bool>>();
            foreach (DeviceVM deviceVM in pjlist)
            {
                count++;
                Task<bool> task = Task.Run(() =>
                {
                    bool rtn = false;
                    if (deviceVM.IsUsePJLink)
                    {
                        string prefix = $"{deviceVM.IpAddress} {deviceVM.Name} <{cmd_type}>";
                        BroadcastMsg($"{prefix} SEND {cmd}");
                        string response = deviceVM.SetMuteState(cmd, cmd_type);
                        if (response.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            rtn = true;
                        }
                    }
                    else if (deviceVM.DeviceType == DeviceTypeEnum.DeviceType.HQPro1000)
                    {
                        string prefix = deviceVM.IpAddress + " " + deviceVM.Name + " <" + cmd_type + ">";
                        BroadcastMsg($"{prefix} SEND {cmd}");

                        bool mute = false;
                        if (cmd == StateEnum.MuteStates.AmuteOff || cmd == StateEnum.MuteStates.AVmuteOff || cmd == StateEnum.MuteStates.VmuteOff)
                        {
                            mute = false;
                        }
                        else if (cmd == StateEnum.MuteStates.AmuteOn || cmd == StateEnum.MuteStates.AVmuteOn || cmd == StateEnum.MuteStates.VmuteOn)
                        {
                            mute = true;
                        }
                        string response = deviceVM.SetH1000MuteState(mute, CommandFromEnumerator.TypeEnum.Menu.ToString());
                        if (response.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            rtn = true;
                        }

                    }
                    else
                    {
                        rtn = SendMuteCommandSingle(cmd, deviceVM, cmd_type);
                    }

                    return rtn;

                });
                tl.Add(task);
            }

            if (count == 0)
            {
                string warningMessage = (string)Application.Current.FindResource("str_ErrorNoProjector");
                // FindResource's result is cast with (string) here, so a resource of another type
                // would throw. A null result is logged as an empty line.
                BroadcastMsg(warningMessage ?? "");
                MessageDialog.Show(warningMessage);
            }

            return tl;
        }

        /// <summary>
        /// The returned bool is true only when a reply containing "P" was received; every
        /// rejection, a reply without "P" and an exception all return false.
        /// </summary>
        public bool SendMuteCommandSingle(StateEnum.MuteStates cmd, DeviceVM p, string cmd_type)
        {
            string prefix = p.IpAddress + " " + p.Name + " <" + cmd_type + ">";
            DateTime d1 = DateTime.Now;
            // The raw command text is looked up before the guards, so history can record the exact
            // bytes sent rather than the enum name.
            string rawCommand = p.GetMuteRawCommand(cmd);
            bool? ack = null;

            // Devices that are not connected, are Off, have IsCrestron set, or have IsAIOLED set
            // without being the AIO163 type are refused. Each refusal logs a NO-SEND line and
            // returns before the monitor is stopped.
            if (p.Status == (int)ProjectorState.NotConnected)
            {
                string noConnectionString = (string)Application.Current.FindResource("str_ErrorNotConnected");
                BroadcastMsg($"{prefix} NO-SEND SetMuteState:{cmd} {noConnectionString}");
                return false;
            }
            else if (p.Status == (int)ProjectorState.Off)
            {
                BroadcastMsg($"{prefix} NO-SEND SetMuteState:{cmd} is at standby mode");
                return false;
            }
            else if (p.IsCrestron)
            {
                BroadcastMsg($"{prefix} NO-SEND SetMuteState:{cmd} is with old network SW(IsCrestron)");
                return false;
            }
            else if (p.IsAIOLED && p.DeviceType != DeviceTypeEnum.DeviceType.MivatixAIO163LEDRS232)
            {
                BroadcastMsg($"{prefix} NO-SEND SetMuteState:{cmd} QUAD LED Display not support Mute command.");
                return false;
            }


            // Same stop, wait 100 ms, check-alive pattern as SendCommandSingle.
            // StartMonitor(false) at the end runs after the catch as well.
            p.StopMonitor();
            Thread.Sleep(100);
            try
            {
                if (!p.MonitorAlive()) throw new InvalidOperationException("open telnet port failed");
                BroadcastMsg($"{prefix} SEND {cmd}");

                string response = "";
                BroadcastMsg($"{prefix} SEND SetMuteState:{cmd}");
                // The mute call depends on DeviceType. A type that matches none of the four
                // branches leaves response empty, which falls into the "may fail" branch and
                // records ack false.
                if (p.DeviceType == DeviceTypeEnum.DeviceType.MivatixProjectorRS232)
                {
                    response = p.SetMuteState(cmd, cmd_type);
                }
                else if (p.DeviceType == DeviceTypeEnum.DeviceType.MivatixIFPRS232
                    || p.DeviceType == DeviceTypeEnum.DeviceType.MivatixFPRS232)
                {
                    response = p.SetIFPMuteState(cmd);
                }
                else if (p.DeviceType == DeviceTypeEnum.DeviceType.MivatixAIO163LEDRS232)
                {
                    response = p.SetAIO163MuteState(cmd);
                }
                else if (p.DeviceType == DeviceTypeEnum.DeviceType.MivatixCtrlHub)
                {
                    response = p.SetOCHubMuteState(cmd);
                }

                // When the reply is accepted, setMuteStatus updates the device's cached mute state
                // to match cmd.
                if (response.IndexOf("P") >= 0)
                {
                    BroadcastMsg($"{prefix} RECV {response}");
                    {
                        p.setMuteStatus(cmd);
                    }
                    ack = true;
                }
                else
                {
                    BroadcastMsg($"{prefix} RECV {response}, set command may fail.");
                    ack = false;
                }
                // History is written only inside the try, so an exception leaves no history row
                // and ack stays null.
                HistoryManager.InsertHistory(cmd_type, p, rawCommand, d1, DateTime.Now, ack);
                p.AddHistory(response);


            }
            catch (Exception ex)
            {
                BroadcastMsg($"{prefix} ERR SetMuteState:{cmd} {ex.Message}");

            }

            p.StartMonitor(false);
            return ack == true;

        }


        /// <summary>
        /// send power button command
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="pjlist"></param>
        /// <param name="cmd_type"></param>
        /// <returns></returns>
        public List<Task<bool>> SendPowerCommand(StateEnum.PowerStates cmd, ObservableCollection<DeviceVM> pjlist, string cmd_type)
        {
            // Fans out power requests; PJLink devices use SetPowerStatus, and the others are
            // turned into raw "~0000" commands sent through SendCommandSingle.
            int count = 0;
            List<Task<bool>> tl = new List<Task<bool>>();
            foreach (DeviceVM p in pjlist)
            {
                count++;
                Task<bool> t = Task.Run(() =>
                {
                    bool rtn = false;
                    if (p.IsUsePJLink == true)
                    {
                        string prefix = p.IpAddress + " " + p.Name + " <" + cmd_type + ">";
                        BroadcastMsg($"{prefix} SEND Power {cmd}");
                        // The PJLink reply is not inspected; the task reports true as soon as
                        // SetPowerStatus returns.
                        p.SetPowerStatus(cmd, cmd_type);
                        rtn = true;
                    }
                    else
                    {
                        // Only On and Off are mapped. Any other PowerStates value leaves rtn false
                        // without sending anything.
                        if (cmd == StateEnum.PowerStates.On)
                        {
                            rtn = SendCommandSingle("~0000 1", p, cmd_type);
                        }
                        else if (cmd == StateEnum.PowerStates.Off)
                        {
                            rtn = SendCommandSingle("~0000 0", p, cmd_type);
                        }

                    }

                    return rtn;
                });
                tl.Add(t);
            }

            if (count == 0)
            {
                string warningMessage = (string)Application.Current.FindResource("str_ErrorNoProjector");
                BroadcastMsg(warningMessage??"");
                MessageDialog.Show(warningMessage);
            }

            return tl;
        }


        /// <summary>
        /// Send a broadcast message to one device
        /// </summary>
        /// <param name="p"></param>
        /// <param name="broadcastMsg"></param>
        /// <param name="cmd_type"></param>
        /// <returns></returns>
        public bool SendBroadcastCommandSingle(DeviceVM p, string broadcastMsg, string cmd_type)
        {
            string prefix = p.IpAddress + " " + p.Name + " <" + cmd_type + ">";
            bool rtn = false;

            // The IsH1000 path runs synchronously with the Menu command type. The other path
            // starts a Task that is not awaited, and its result from SendCommandSingle is
            // discarded.
            if (p.IsH1000)
            {
                p.BroadcastH1000Message(broadcastMsg, CommandFromEnumerator.TypeEnum.Menu.ToString());
            }
            else
            {
                // Because this Task is not awaited, the method returns before the message is sent.
                // Any outcome shows only in the console log and device history.
                Task.Run(() =>
                {
                    SendCommandSingle("~00210 " + broadcastMsg, p, cmd_type);
                });
            }

            // rtn is never assigned after initialisation, so both paths return false.
            return rtn;
        }

        //June 24, 2022
        public bool SendClearBroadcastCommandSingle(DeviceVM p, string cmd_type)
        {
            string prefix = p.IpAddress + " " + p.Name + " <" + cmd_type + ">";
            bool rtn = false;

            // Used only in the NO-SEND log line; the command actually sent is chosen below from
            // the model name.
            string cmd = "ClearBroadcast";

            if (p.Status == (int)ProjectorState.NotConnected)
            {
                string v = Application.Current.FindResource("str_ErrorNotConnected") as string;

                BroadcastMsg(prefix + " " + "NO-SEND " + cmd + " " + v);
                return rtn;
            }


            DateTime startDatetime = DateTime.Now;
            string sendcmd = "";
            bool? ack = null;

            p.StopMonitor();
            System.Threading.Thread.Sleep(100);
            try
            {
                if (!p.MonitorAlive()) throw new InvalidOperationException("open telnet port failed");
                string response = "";

                BroadcastMsg(prefix + " " + "SEND GetRegulatoryModelName:~00151 3");
                // The model-name reply picks the clear command. The four listed replies get
                // "~00140 74", and every other reply, including an empty one, gets "~00140 20".
                response = p.GetRegulatoryModelName();
                BroadcastMsg(prefix + " " + "RECV " + response);
                p.AddHistory(response);

                switch (response)
                {
                    case "OKDAZUTNZT":
                    case "OKDAZUTNZTST":
                    case "OKDAZULNZT":
                    case "OKDAZULNZTST":
                        sendcmd = "~00140 74";
                        BroadcastMsg(prefix + " " + "SEND ClearBroadcast:~00140 74");
                        response = p.SendCommand(sendcmd, cmd_type);      //XU system and LU378 hardcode
                        break;
                    default:
                        sendcmd = "~00140 20";
                        BroadcastMsg(prefix + " " + "SEND ClearBroadcast:~00140 20");
                        response = p.SendCommand(sendcmd, cmd_type);      //other system hardcode
                        break;
                }


                // Unlike SendCommandSingle, "OK" does not count here. An empty reply gives null, a
                // reply containing "P" gives true, and anything else gives false.
                if (response == "") ack = null;
                else if (response.IndexOf("P") >= 0) ack = true;  // P
                else ack = false;

                // History records the clear command that was sent, not the model-name query before
                // it; the query's reply only goes to AddHistory.
                HistoryManager.InsertHistory(cmd_type, p, sendcmd, startDatetime, DateTime.Now, ack);
                BroadcastMsg(prefix + " " + "RECV " + response);

                p.AddHistory(response);

            }
            catch (Exception e)
            {
                Console.WriteLine("SendCommand exception: {0}", e.Message);

                var notconnected = Application.Current.FindResource("str_ErrorNotConnected") as string;

                BroadcastMsg(prefix + " " + notconnected);
            }

            p.StartMonitor(false);
            // rtn is not changed after the connection check, so the result of the clear command is
            // visible only in history and the log.
            return rtn;
        }


        /// <summary>
        /// Fire-and-forget: one Task per device, none returned to the caller. PJLink devices are
        /// skipped.
        /// </summary>
        public void SendClearBroadcastCommand(ObservableCollection<DeviceVM> pjlist, string cmd_type)   //June 24, 2022
        {
            int count = 0;
            foreach (DeviceVM p in pjlist)
            {
                count++;
                Task.Run(() =>
                {
                    if (p.IsUsePJLink == true)
                    {
                    }
                    else
                    {
                        SendClearBroadcastCommandSingle(p, cmd_type);
                    }
                });

            }


            if (count == 0)
            {
                var v = Application.Current.FindResource("str_ErrorNoProjector") as string;

                BroadcastMsg(v);
                MessageDialog.Show(v);
            }
        }

        /// <summary>
        /// Runs the focus sequence on the calling thread; StartActiveFocus invokes it from a Task.
        /// Nothing is returned, so results reach the user through the DeviceVM Show/Process methods
        /// and the log.
        /// </summary>
        public void StartActiveFocusSingle(DeviceVM p, string cmd_type)
        {
            string prefix = p.IpAddress + " " + p.Name + " <" + cmd_type + ">";
            string cmd = "StartActiveFocus";

            // NotConnected and Off devices are refused before the processing indicator is shown or
            // the monitor is stopped.
            if (p.Status == (int)ProjectorState.NotConnected)
            {
                string v = Application.Current.FindResource("str_ErrorNotConnected") as string;

                BroadcastMsg(prefix + " " + "NO-SEND " + cmd + " " + v);
            }
            else if (p.Status == (int)ProjectorState.Off)
            {
                BroadcastMsg(prefix + " " + "NO-SEND " + cmd + " is at standby mode");
            }
            else
            {
                // Called before the monitor is paused, so the indicator appears even if the
                // connection check then fails.
                p.ShowActiveFocusProcessing();

                {
                    p.StopMonitor();
                    System.Threading.Thread.Sleep(100);
                    try
                    {
                        if (!p.MonitorAlive()) throw new InvalidOperationException("open telnet port failed");
                        string response;

                        // Check the auto focus capability
                        BroadcastMsg(prefix + " " + "SEND GetCameraStatus");
                        // The focus run requires the camera status reply to be exactly "1". Any
                        // other text, including an empty string, is passed to
                        // ShowCameraStatusError.
                        response = p.GetCameraStatus();
                        BroadcastMsg(prefix + " " + "RECV " + response);
                        p.AddHistory(response);

                        // Check Capability
                        if (response == "1")
                        {
                            // Ask Projector
                            BroadcastMsg(prefix + " " + "SEND StartActiveFocus");
                            response = p.StartActiveFocus();
                            BroadcastMsg(prefix + " " + "RECV " + response);
                            p.AddHistory(response);

                            // As elsewhere, a capital "P" anywhere in the reply counts as
                            // acceptance. ProcessActiveFocus then runs before the completion line
                            // is logged.
                            if (response.IndexOf("P") >= 0)
                            {

                                p.ProcessActiveFocus();
                                BroadcastMsg(prefix + " " + "ActiveFocus completed");
                            }
                            else
                            {
                                p.ShowStartActiveFocusFail(response);
                            }
                        }
                        else
                        {
                            p.ShowCameraStatusError(response);
                        }

                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("SendCommand exception: {0}", e.Message);

                        var notconnected = Application.Current.FindResource("str_ErrorNotConnected") as string;

                        BroadcastMsg(prefix + " " + notconnected);
                    }

                    p.StartMonitor(false);
                }
            }
        }

        /// <summary>
        /// Fans out focus runs without returning tasks. PJLink devices do nothing, and devices
        /// whose IsActiveFocusProcessing is true are skipped.
        /// </summary>
        public void StartActiveFocus(ObservableCollection<DeviceVM> pjlist, string cmd_type)
        {
            int count = 0;
            foreach (DeviceVM p in pjlist)
            {
                count++;

                Task.Run(() =>
                {
                    if (p.IsUsePJLink == true)
                    {

                    }
                    else
                    {
                        // The flag is read inside the Task, after it has started, not when the
                        // loop queues it.
                        if (p.IsActiveFocusProcessing == false)
                        {
                            StartActiveFocusSingle(p, cmd_type);
                        }
                    }
                });
            }


            if (count == 0)
            {
                var v = Application.Current.FindResource("str_ErrorNoProjector") as string;

                BroadcastMsg(v);
                MessageDialog.Show(v);
            }
        }


        /// <summary>
        /// RS232 send IKEY command
        /// </summary>
        /// <param name="presetIdx"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool SendSwitchPresetCommandSingle(string presetIdx, DeviceVM p, string cmd_type)
        {
            // Unlike the other Single methods, this one does not call MonitorAlive before sending;
            // the preset call itself must fail to reach the catch.
            string prefix = p.IpAddress + " " + p.Name + " <" + cmd_type + ">";
            string command = "SwitchPreset";
            bool rtn = false;
            if (p.Status == (int)ProjectorState.NotConnected)
            {
                string localized_string = Application.Current.FindResource("str_ErrorNotConnected") as string;
                BroadcastMsg($"{prefix} NO-SEND {command} {localized_string}");
                return false;
            }
            else if (p.Status == (int)ProjectorState.Off)
            {
                BroadcastMsg($"{prefix} NO-SEND {command} is at standby mode");
                return false;
            }

            p.StopMonitor();
            System.Threading.Thread.Sleep(100);

            try
            {
                BroadcastMsg($"{prefix} SEND SwitchPreset");
                string response = p.SwitchPreset(presetIdx);
                BroadcastMsg($"{prefix} RECV {response}");
                p.AddHistory(response);
                // Success here is an "OK" match in any case, not the "P" marker used by the raw
                // commands.
                if (response.IndexOf("OK", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    rtn = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SendCommand exception: {0}", e.Message);

                var notconnected = Application.Current.FindResource("str_ErrorNotConnected") as string;
                BroadcastMsg($"{prefix} {notconnected}");
            }
            p.StartMonitor(false);
            return rtn;
        }


        /// <summary>
        /// Fans out preset switches. PJLink devices get an immediate false.
        /// </summary>
        public List<Task<bool>> SendSwitchPresetCommand(string presetIdx, ObservableCollection<DeviceVM> pjlist, string cmd_type)
        {
            int count = 0;
            List<Task<bool>> tl = new List<Task<bool>>();
            foreach (DeviceVM p in pjlist)
            {
                count++;
                Task<bool> t = Task.Run(() =>
                {
                    // Skip PJLink device
                    if (p.IsUsePJLink == true)
                    {
                        return false;
                    }
                    else
                    {
                        return SendSwitchPresetCommandSingle(presetIdx, p, cmd_type);
                    }
                });
                tl.Add(t);
            }
            // The tasks are returned unawaited. With an empty list, an empty list is returned and
            // no warning is shown.
            return tl;
        }
    }
}
