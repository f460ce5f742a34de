/*
 * Backs a screen that lists stored OSD data files, a set of devices checked for OSD clone support,
 * and the ten newest log entries. The four commands pass a string key to whatever CommandAction
 * the owner sets. Each file item sends its own delete command back through
 * On_OSDData_CommandAction. Device checks start a JSON-RPC connect for each device, wait on
 * background tasks with 30-second limits, set support flags on each DeviceVM, then rebuild
 * SelectDeviceColle with supported devices first. A device matches a file when its regulatory
 * model name fits the file's model name and, for the full check, its system version fits too.
 */
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;
using lanlaLia.View.Component;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace lanlaLia.ViewModel
{
    public class OSDCloneControlVM : ViewModelBase
    {
        /// <summary>
        /// Kept in step with _emptyHintVisibility by the two property setters below; neither field
        /// should be written directly.
        /// </summary>
        private bool _isShowEmptyHint = false;
        private Visibility _emptyHintVisibility = Visibility.Collapsed;

        private bool _isSelectedDataFile = false;
        private bool _isSelectedDevice = false;

        #region Command

        /// <summary>
        /// Built on first read and then cached, so every binding shares one instance; running it
        /// only forwards "CmdImport" to CommandAction, and the other three commands work the same
        /// way with their own keys.
        /// </summary>
        CommandBase _cmdImport = null;
        public CommandBase CmdImport
        {
            get
            {
                return _cmdImport ?? (_cmdImport = new CommandBase(
                        x =>
                        {
                            ExecuteCommand("CmdImport");
                        },
                        null
                  ));
            }
        }


        CommandBase _cmdExport = null;
        public CommandBase CmdExport
        {
            get
            {
                return _cmdExport ?? (_cmdExport = new CommandBase(
                        x =>
                        {
                            ExecuteCommand("CmdExport");
                        },
                        null
                  ));
            }
        }

        CommandBase _cmdCloneDevice = null;
        public CommandBase CmdCloneDevice
        {
            get
            {
                return _cmdCloneDevice ?? (_cmdCloneDevice = new CommandBase(
                        x =>
                        {
                            ExecuteCommand("CmdCloneDevice");
                        },
                        null
                  ));
            }
        }

        CommandBase _cmdHistory = null;
        public CommandBase CmdHistory
        {
            get
            {
                return _cmdHistory ?? (_cmdHistory = new CommandBase(
                        x =>
                        {
                            ExecuteCommand("CmdHistory");
                        },
                        null
                  ));
            }
        }
        #endregion Command

        #region Action
        /// <summary>
        /// Set by the owning view; it receives the command key and this view model, and
        /// ExecuteCommand ignores its return value. While it is null, the four commands do nothing.
        /// </summary>
        public Func<string, OSDCloneControlVM, bool> CommandAction { get; set; } = null;
        private void ExecuteCommand(string cmdKey)
        {
            if (CommandAction != null)
            {
                CommandAction?.Invoke(cmdKey, this);
            }
        }

        /// <summary>
        /// Attached to every file item in AddFile and detached in DeleteFile. Only "CmdDelete" is
        /// handled; any other key is ignored, and the result is always true.
        /// </summary>
        private bool On_OSDData_CommandAction(string cmdKey, OSDDataVM sender)
        {
            switch (cmdKey)
            {
                case "CmdDelete":
                    // The event is written before the user confirms, so a cancelled delete is
                    // still counted.
                    Analytics.WriteEvent(AnalyticsEvents.OSDClone_Delete_Single);
                    // AskDelete returns bool?, so only an explicit true deletes; false or null
                    // (the dialog closed without a choice) keeps the file.
                    if (AskDelete(sender) == true)
                    {
                        DeleteFile(sender);
                    }
                    break;
            }
            return true;
        }
        #endregion Action

        #region Property

        /// <summary>
        /// The two setters call each other, and the equality guards end the loop. Example: setting
        /// true stores true, sets EmptyHintVisibility to Visible, that setter sets IsShowEmptyHint
        /// to true again, and that finds the value unchanged and stops.
        /// </summary>
        public bool IsShowEmptyHint
        {
            get { return _isShowEmptyHint; }
            set
            {
                if (_isShowEmptyHint != value)
                {
                    _isShowEmptyHint = value;
                    RaisePropertyChanged("IsShowEmptyHint");

                    if (_isShowEmptyHint)
                    {
                        EmptyHintVisibility = Visibility.Visible;
                    }
                    else
                    {
                        EmptyHintVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Any value other than Visible, Hidden included, turns IsShowEmptyHint off.
        /// </summary>
        public System.Windows.Visibility EmptyHintVisibility
        {
            get => _emptyHintVisibility;
            set
            {
                if (_emptyHintVisibility != value)
                {
                    _emptyHintVisibility = value;
                    RaisePropertyChanged(nameof(EmptyHintVisibility));

                    if (_emptyHintVisibility == Visibility.Visible)
                    {
                        IsShowEmptyHint = true;
                    }
                    else
                    {
                        IsShowEmptyHint = false;
                    }
                }
            }
        }

        /// <summary>
        /// Written by UpdateDataFileSelectedStatus, and IsSelectedDevice by
        /// UpdateDeviceSelectedStatus; change notices fire only when the value really flips.
        /// </summary>
        public bool IsSelectedDataFile
        {
            get { return _isSelectedDataFile; }
            set
            {
                if (_isSelectedDataFile != value)
                {
                    _isSelectedDataFile = value;
                    RaisePropertyChanged("IsSelectedDataFile");
                }
            }
        }

        public bool IsSelectedDevice
        {
            get { return _isSelectedDevice; }
            set
            {
                if (_isSelectedDevice != value)
                {
                    _isSelectedDevice = value;
                    RaisePropertyChanged("IsSelectedDevice");
                }
            }
        }

        /// <summary>
        /// The devices that the check methods go through; callers fill it before a check, and it
        /// raises no change notices.
        /// </summary>
        public List<DeviceVM> DeviceList { get; set; } = new List<DeviceVM>();

        /// <summary>
        /// Holds every log added through AddLog, sorted newest first; LogColle shows at most its
        /// first ten.
        /// </summary>
        public List<OSDLogVM> LogList { get; set; } = new List<OSDLogVM>();

        public ObservableCollection<OSDCloneDeviceVM> SelectDeviceColle { get; set; } = new ObservableCollection<OSDCloneDeviceVM>();

        public ObservableCollection<OSDDataVM> OSDDataFileColle { get; set; } = new ObservableCollection<OSDDataVM>();

        public ObservableCollection<OSDLogVM> LogColle { get; set; } = new ObservableCollection<OSDLogVM>();
        #endregion Property

        /// <summary>
        /// AddFile inserts at index 0, so the last file in the loaded list ends up at the top.
        /// Entries already in OSDDataFileColle are kept, and loaded files are not saved again.
        /// </summary>
        public void LoadData()
        {
            List<OSDDataVM> fileList = OSDFileHelper.Instance.LoadAllData();
            foreach (OSDDataVM vm in fileList)
            {
                AddFile(vm);
            }

            IsShowEmptyHint = OSDDataFileColle.Count == 0;
        }


        /// <summary>
        /// Two names in the same list count as the same model in CheckModelSizeRule. For devices in
        /// the first three lists, CheckVersion also uses the looser prefix rule.
        /// </summary>
        readonly List<string> Model51List = new List<string>() { "L65OA-BOP111A-G", "L75OA-BOP111A-G", "L86OA-BOP111A-G", "ULUGRK", "UTUGRK", "UBLGRK" };
        readonly List<string> Model52List = new List<string>() { "ULUNRK", "UTUNRK", "UBLNRK" };
        readonly List<string> Model52pList = new List<string>() { "ULUNRK+", "UTUNRK+", "UBLNRK+" };
        readonly List<string> Model31List = new List<string>() { "SLUGRK", "STUGRK", "SBLGRK" };
        readonly List<string> Model32List = new List<string>() { "SLUNRK", "STUNRK", "SBLNRK" };

        /// <summary>
        /// The first entry is special: a file with that name matches only a device with that exact
        /// name (see CheckModelSizeRule).
        /// </summary>
        readonly List<string> ModelFPList = new List<string>() { "NSUUGK", "NSLUGK", "NSTUGK", "NSBLGK", "NSKBGK" };
        /// <summary>
        /// Full check of every device against a file's model name and version. It creates a window
        /// and clears an observable collection, so it runs on the UI thread. Devices that are not
        /// PowerON are marked unsupported without connecting. A background task waits for the
        /// connects, runs the per-device model and version checks, then closes the loading dialog.
        /// </summary>
        public void CheckAllDeviceSupport(string modelName, string sysVersion)
        {
            LoadingWindow wnd = new LoadingWindow(30000)
            {
                Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive)
            };
            List<Task<JsonRpcEnumConnectionCode>> checkTasks = new List<Task<JsonRpcEnumConnectionCode>>();
            SelectDeviceColle.Clear();

            for (int i = 0; i < DeviceList.Count; i++)
            {
                DeviceVM d = DeviceList.ElementAt(i);
                if (d.WorkingStatus == StateEnum.WorkingStates.PowerON)
                {
                    checkTasks.Add(d.ConnectJsonRpcAsync());
                }
                else
                {
                    d.IsJsonRpcSupport = false;
                    d.IsOSDCloneSupport = false;
                    LogWriteLine(d.IpAddress, d.Name, "CheckAllDeviceSupport", "Device is not ready:" + d.WorkingStatus.ToString() + "");
                }
            }

            var task = Task.Factory.StartNew(() =>
            {
                if (checkTasks.Count > 0)
                {
                    Task[] array = checkTasks.ToArray();
                    // The timeout result is ignored: after 30 seconds the check goes on with
                    // whatever flags the devices have by then, and unfinished connects are not
                    // cancelled.
                    Task.WaitAll(array, 30000);

                    // Runs one check for every entry in DeviceList. Devices skipped above already
                    // have IsJsonRpcSupport false, so they stay unsupported.
                    List<Task> vs = CreateCheckFwTask(modelName, sysVersion, checkTasks);
                    Task.WaitAll(vs.ToArray(), 30 * 1000);
                }
                wnd.CloseDialog();
            });

            // Blocks here until the background task closes the dialog, so the sort below sees the
            // final support flags.
            wnd.ShowDialog();

            List<OSDCloneDeviceVM> sortList = new List<OSDCloneDeviceVM>();
            foreach (DeviceVM item in DeviceList)
            {
                var osdVM = new OSDCloneDeviceVM(item);
                sortList.Add(osdVM);
            }

            // Higher key first: supported adds 1000, Status 5 adds 100, Status 0 adds 10, then the
            // numeric IP form is turned into a fraction below 1 and negated. Example: 3232235777
            // becomes 0.3232235777, so a supported device with Status 5 scores about 1099.68. The
            // fraction is always in [0,1), so it only orders devices inside the same flag group.
            sortList = sortList.OrderByDescending(x => (x.IsSupport ? 1000 : 0) + (x.OrigDevice.Status == 5 ? 100 : 0) + (x.OrigDevice.Status == 0 ? 10 : 0) + (double.Parse("0." + x.OrigDevice.IpAddress.IPString2UInt(), CultureInfo.InvariantCulture) * -1)).ToList();
            foreach (OSDCloneDeviceVM item in sortList)
            {
                SelectDeviceColle.Add(item);
            }
            // The list now holds new OSDCloneDeviceVM objects, so the selection flag is worked out
            // again from them.
            UpdateDeviceSelectedStatus();
        }


        /// <summary>
        /// Variant with no dialog. It connects every device whatever its WorkingStatus and blocks
        /// the calling thread on task.Wait(). It touches SelectDeviceColle only through the
        /// Dispatcher, so it can be called from a worker thread.
        /// </summary>
        public void CheckAllDeviceSupportSilence(string modelName, string sysVersion)
        {
            List<Task<JsonRpcEnumConnectionCode>> checkTasks = new List<Task<JsonRpcEnumConnectionCode>>();
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SelectDeviceColle.Clear();
            }));

            for (int i = 0; i < DeviceList.Count; i++)
            {
                DeviceVM d = DeviceList.ElementAt(i);
                checkTasks.Add(d.ConnectJsonRpcAsync());
            }

            var task = Task.Factory.StartNew(() =>
            {
                if (checkTasks.Count > 0)
                {
                    Task[] array = checkTasks.ToArray();
                    Task.WaitAll(array, 30000);

                    List<Task> vs = CreateCheckFwTask(modelName, sysVersion, checkTasks);
                    Task.WaitAll(vs.ToArray(), 30 * 1000);
                }
            });
            task.Wait();

            List<OSDCloneDeviceVM> sortList = new List<OSDCloneDeviceVM>();
            foreach (DeviceVM item in DeviceList)
            {
                var osdVM = new OSDCloneDeviceVM(item);
                sortList.Add(osdVM);
            }
            // OrderByDescending is stable, so inside the supported and unsupported groups the
            // DeviceList order is kept.
            sortList = sortList.OrderByDescending(x => x.IsSupport).ToList();
            // BeginInvoke only queues the additions, so SelectDeviceColle can still be empty when
            // this method returns. IsSelectedDevice is not recomputed here.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (OSDCloneDeviceVM item in sortList)
                {
                    SelectDeviceColle.Add(item);
                }
            }));
        }

        /// <summary>
        /// Checks general OSD clone support with no file to match. After the connects it reads each
        /// PowerON device's regulatory model name and applies CheckJsonRpcSupport instead of the
        /// model and version rules.
        /// </summary>
        public void CheckAllDeviceSupport()
        {
            LoadingWindow wnd = new LoadingWindow(30000)
            {
                Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive)
            };
            List<Task<JsonRpcEnumConnectionCode>> checkTasks = new List<Task<JsonRpcEnumConnectionCode>>();
            SelectDeviceColle.Clear();

            for (int i = 0; i < DeviceList.Count; i++)
            {
                DeviceVM d = DeviceList.ElementAt(i);
                if (d.WorkingStatus == StateEnum.WorkingStates.PowerON)
                {
                    checkTasks.Add(d.ConnectJsonRpcAsync());
                }
                else
                {
                    d.IsJsonRpcSupport = false;
                    d.IsOSDCloneSupport = false;
                    LogWriteLine(d.IpAddress, d.Name, "CheckAllDeviceSupport", "Device is not ready:" + d.WorkingStatus.ToString() + "");
                }
            }

            var task = Task.Factory.StartNew(() =>
            {
                if (checkTasks.Count > 0)
                {
                    Task[] array = checkTasks.ToArray();
                    Task.WaitAll(array, 30000);

                    for (int i = 0; i < DeviceList.Count; i++)
                    {
                        DeviceVM d = DeviceList.ElementAt(i);
                        if (d.WorkingStatus == StateEnum.WorkingStates.PowerON)
                        {
                            // .Result blocks only the background thread, so the UI stays
                            // responsive behind the loading dialog.
                            d.RegulatoryModelName = d.GetRegulatoryModelNameAsync().Result;
                            CheckJsonRpcSupport(d);
                        }
                    }
                }
                wnd.CloseDialog();
            });



            wnd.ShowDialog();


            List<OSDCloneDeviceVM> sortList = new List<OSDCloneDeviceVM>();
            foreach (DeviceVM item in DeviceList)
            {
                var osdVM = new OSDCloneDeviceVM(item);
                sortList.Add(osdVM);
            }

            // Same ordering key as the file-based overload above.
            sortList = sortList.OrderByDescending(x => (x.IsSupport ? 1000 : 0) + (x.OrigDevice.Status == 5 ? 100 : 0) + (x.OrigDevice.Status == 0 ? 10 : 0) + (double.Parse("0." + x.OrigDevice.IpAddress.IPString2UInt(), CultureInfo.InvariantCulture) * -1)).ToList();
            foreach (OSDCloneDeviceVM item in sortList)
            {
                SelectDeviceColle.Add(item);
            }
            UpdateDeviceSelectedStatus();
        }

        /// <summary>
        /// The insert goes through Dispatcher.Invoke so workers can add files, but the empty-hint
        /// update after it runs on the calling thread. With isWriteFile true, the item is saved
        /// only after it is shown in the list.
        /// </summary>
        public void AddFile(OSDDataVM vm, bool isWriteFile = false)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        OSDDataFileColle.Insert(0, vm);
                    }));

            // Routes this item's own commands, such as delete, to On_OSDData_CommandAction.
            vm.CommandAction = On_OSDData_CommandAction;
            IsShowEmptyHint = OSDDataFileColle.Count == 0;
            if (isWriteFile == true)
            {
                vm.SaveData();
            }
        }

        /// <summary>
        /// The callback is detached first so the removed item no longer sends commands here. The
        /// removal does not go through the Dispatcher, so call this on the UI thread. The selection
        /// flag is worked out again because the deleted item may have been the selected one.
        /// </summary>
        public void DeleteFile(OSDDataVM vm)
        {
            vm.CommandAction = null;
            OSDDataFileColle.Remove(vm);
            IsShowEmptyHint = OSDDataFileColle.Count == 0;
            vm.DeleteData();
            UpdateDataFileSelectedStatus();
        }

        #region Dialog

        public bool? AskDelete(OSDDataVM vm)
        {
            // Text is the "str_Delete" resource, the file name and a question mark. FindResource
            // throws if a key is missing.
            string src = (string)Application.Current.FindResource("str_Delete") + " " + vm.FileName + "?";
            bool? res = MessageDialog.Show(src, "", (string)Application.Current.FindResource("str_Delete"), (string)Application.Current.FindResource("str_Brdcst_cancel"));

            return res;
        }

        /// <summary>
        /// An empty group returns false without showing a dialog. The question names only the first
        /// item's ModelName.
        /// </summary>
        public bool? AskDeleteGroup(List<OSDDataVM> group)
        {
            if (group.Count <= 0)
            {
                return false;
            }

            OSDDataVM vm = group.ElementAt(0);
            string src = (string)Application.Current.FindResource("str_Delete") + " " + vm.ModelName + "?";
            bool? res = MessageDialog.Show(src, "", (string)Application.Current.FindResource("str_Delete"), (string)Application.Current.FindResource("str_Brdcst_cancel"));

            return res;
        }
        #endregion Dialog

        #region Log


        /// <summary>
        /// Adds to the full list, sorts it newest first and shows the entry only if it ranks in the
        /// top ten; the last shown row is then dropped to keep ten. Example: with ten shown and the
        /// new entry ranked 3rd, it goes in at index 3, the count reaches 11, and the oldest row is
        /// removed. Ranked 12th, it is not shown at all.
        /// </summary>
        public OSDLogVM AddLog(OSDLogModel model)
        {
            OSDLogVM vm = new OSDLogVM(model);
            LogList.Add(vm);
            // Sorting is stable and the new item was appended, so an entry with the same LogTime
            // as older ones lands after them.
            LogList = LogList.OrderByDescending(x => x.LogTime).ToList();
            int index = LogList.IndexOf(vm);
            if (index < 10)
            {
                LogColle.Insert(index, vm);
            }
            if (LogColle.Count > 10)
            {
                LogColle.RemoveAt(LogColle.Count - 1);
            }
            return vm;
        }

        /// <summary>
        /// Replaces the shown rows with the first ten entries in the order OSDFileHelper returns
        /// them; LogList is left as it is.
        /// </summary>
        public void UpdateLog()
        {
            List<OSDLogVM> list = OSDFileHelper.Instance.GetLogList();
            if (list.Count > 10)
            {
                list = list.GetRange(0, 10);
            }
            LogColle.Clear();
            foreach (OSDLogVM item in list)
            {
                LogColle.Add(item);
            }
        }

        #endregion Log

        /// <summary>
        /// True while any file item is selected; call after selections change.
        /// </summary>
        public void UpdateDataFileSelectedStatus()
        {
            OSDDataVM vm = OSDDataFileColle.FirstOrDefault(x => x.IsSelected == true);
            IsSelectedDataFile = vm != null;
        }


        public void UpdateDeviceSelectedStatus()
        {
            OSDCloneDeviceVM vm = SelectDeviceColle.FirstOrDefault(x => x.IsSelected == true);
            IsSelectedDevice = vm != null;
        }

        #region Private Method

        /// <summary>
        /// Starts one Task.Run per device and returns the tasks without waiting on them.
        /// </summary>
        private List<Task> CreateCheckFwTask(string modelName, string sysVersion, List<Task<JsonRpcEnumConnectionCode>> checkTasks)
        {
            List<Task> vs = new List<Task>();
            for (int i = 0; i < DeviceList.Count; i++)
            {
                // The lambda copies the loop index because C# shares one i across a for loop;
                // without the copy, tasks that start late would read i == Count and fail in
                // ElementAt.
                int idx = i;
                vs.Add(Task.Run(() =>
                {
                    DeviceVM d = DeviceList.ElementAt(idx);
                    if (d.IsJsonRpcSupport == true)
                    {
                        // Monitoring is stopped while the model and version are queried, and
                        // restarted below only for devices that report a real model name.
                        d.StopMonitor();
                        bool isSameModelName = false;
                        // Called before the model-name test below because CheckModelName also
                        // fetches and stores RegulatoryModelName, so that test sees the fresh
                        // value.
                        isSameModelName = CheckModelName(modelName, d);
                        if (d.RegulatoryModelName == "F" || d.RegulatoryModelName == "" || d.RegulatoryModelName == null)
                        {
                            d.IsOSDCloneSupport = false;
                        }
                        else
                        {
                            if (isSameModelName == true)
                            {
                                bool isSameVersion = CheckVersion(sysVersion, d);
                                d.IsOSDCloneSupport = isSameVersion;
                            }
                            else
                            {
                                d.IsOSDCloneSupport = false;
                            }
                            d.StartMonitor(false);
                        }
                    }
                    else
                    {
                        d.IsOSDCloneSupport = false;
                    }
                }));
            }

            return vs;
        }

        /// <summary>
        /// Waits synchronously on the version query; isSameVersion is set inside the continuation
        /// and read only after Wait returns. Devices in the 51, 52 and 52+ groups use the prefix
        /// rule; all others need an exact, case-sensitive match.
        /// </summary>
        private bool CheckVersion(string sysVersion, DeviceVM d)
        {
            bool isSameVersion = false;
            d.GetSystemVersionAsync().ContinueWith(v =>
            {
                string ver = v.Result;
                // Stored on the device so the log line below shows the version that was compared.
                d.SystemVersion = ver;
                if (Model51List.Contains(d.RegulatoryModelName) || Model52List.Contains(d.RegulatoryModelName) || Model52pList.Contains(d.RegulatoryModelName))
                {
                    isSameVersion = CheckVersionNumberRule(sysVersion, d.SystemVersion);
                }
                else
                {
                    isSameVersion = ver == sysVersion;
                }
            }).Wait();
            LogWriteLine(d.IpAddress, d.Name, "CheckSoftwareVersion", "OSD file:" + sysVersion + ", Device:" + d.SystemVersion + "");
            return isSameVersion;
        }

        /// <summary>
        /// Waits synchronously on the model-name query and stores the result on the device. The
        /// first test that passes wins: exact equality, then the device's own CheckOsdImportSupport
        /// for the file model, then a shared model group.
        /// </summary>
        private bool CheckModelName(string modelName, DeviceVM d)
        {
            bool isSameModelName = false;

            d.GetRegulatoryModelNameAsync().ContinueWith(x =>
            {
                d.RegulatoryModelName = x.Result;

                if (modelName == d.RegulatoryModelName)
                {
                    isSameModelName = true;
                }
                else if (d.CheckOsdImportSupport(modelName) == true)
                {
                    isSameModelName = true;
                }
                else if (CheckModelSizeRule(modelName, d.RegulatoryModelName) == true)
                {
                    isSameModelName = true;
                }
                else
                {
                    isSameModelName = false;
                }
            }).Wait();

            LogWriteLine(d.IpAddress, d.Name, "CheckRegulatoryModelName", "OSD file:" + modelName + ", Device:" + d.RegulatoryModelName + "");

            return isSameModelName;
        }

        /// <summary>
        /// Example: file "ULUGRK" and device "UTUGRK" are both in Model51List, so the result is
        /// true. "ULUNRK" and "ULUNRK+" sit in different lists, so it is false. A null name is in
        /// no list and gives false.
        /// </summary>
        private bool CheckModelSizeRule(string fileModelName, string deviceModelName)
        {
            if (Model51List.Contains(fileModelName) && Model51List.Contains(deviceModelName))
            {
                return true;
            }
            else if (Model52List.Contains(fileModelName) && Model52List.Contains(deviceModelName))
            {
                return true;
            }
            else if (Model52pList.Contains(fileModelName) && Model52pList.Contains(deviceModelName))
            {
                return true;
            }
            else if (Model31List.Contains(fileModelName) && Model31List.Contains(deviceModelName))
            {
                return true;
            }
            else if (Model32List.Contains(fileModelName) && Model32List.Contains(deviceModelName))
            {
                return true;
            }
            else if (ModelFPList.Contains(fileModelName) && ModelFPList.Contains(deviceModelName))
            {
                // File "NSUUGK" matches only device "NSUUGK", but file "NSLUGK" matches any name
                // in the FP list, "NSUUGK" included.
                string defaultName = ModelFPList.ElementAt(0);
                if (fileModelName == defaultName)
                {
                    return deviceModelName == defaultName;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool CheckVersionNumberRule(string fileVer, string deviceVer)
        {
            // The full comparison ignores case, but the prefix comparison below uses the default
            // culture-sensitive, case-sensitive string.Compare.
            if (string.Compare(fileVer, deviceVer, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            else if (fileVer.Length >= 8 && deviceVer.Length >= 8)
            {
                bool res = string.Compare(fileVer.Substring(0, 8), deviceVer.Substring(0, 8)) == 0;
                return res;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// CheckJsonRpcFunction's result is compared with both null and true. Both null falls back
        /// to IsJsonRpcSupport, both true means supported, and any mix (true with null, or any
        /// false) means unsupported.
        /// </summary>
        private void CheckJsonRpcSupport(DeviceVM d)
        {
            // "F", empty or null model names count as unsupported, the same as in
            // CreateCheckFwTask.
            if (d.RegulatoryModelName == "F" || d.RegulatoryModelName == "" || d.RegulatoryModelName == null)
            {
                d.IsOSDCloneSupport = false;
                LogWriteLine(d.IpAddress, d.Name, "CheckOSDCloneSupport", "Model:" + d.RegulatoryModelName + " not support");
            }
            else if (d.CheckJsonRpcFunction(JsonRpcEnumFunction.OSDCloneImport) == null && d.CheckJsonRpcFunction(JsonRpcEnumFunction.OSDCloneExport) == null)
            {
                d.IsOSDCloneSupport = d.IsJsonRpcSupport;
            }
            else if (d.CheckJsonRpcFunction(JsonRpcEnumFunction.OSDCloneImport) == true && d.CheckJsonRpcFunction(JsonRpcEnumFunction.OSDCloneExport) == true)
            {
                d.IsOSDCloneSupport = true;
            }
            else
            {
                d.IsOSDCloneSupport = false;
            }
        }

        /// <summary>
        /// Sends a line shaped like "&lt;ip&gt; &lt;name&gt; &lt;MONITOR&gt;
        /// [&lt;method&gt;]:&lt;text&gt;" through SingletonCmd.Instance.BroadcastMsg.
        /// </summary>
        private void LogWriteLine(string ip, string name, string method, string str)
        {
            SingletonCmd.Instance.BroadcastMsg(ip + " " + name + " <MONITOR> [" + method + "]:" + str);
        }


        #endregion
    }
}
