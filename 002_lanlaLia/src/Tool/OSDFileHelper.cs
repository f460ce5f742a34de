/*
 * Stores clone data as separate JSON files in a folder and a history of log entries in one JSON
 * file, with both wrapped in view models. Logs are cached in a list, with new or saved entries
 * placed at the front, and in a dictionary keyed by LogID. GetLogList and SaveLog fill the cache
 * from disk when it is empty, and SaveLog rewrites the whole log file from the list. Failures are
 * logged through WriteLog, returned as false, or both, instead of being thrown. A shared copy is
 * available through the lazily created Instance.
 */
using Newtonsoft.Json;
using lanlaLia.Enums;
using lanlaLia.Model;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lanlaLia.Tool
{
    // 小工具
    public class OSDFileHelper
    {
        /// <summary>
        /// These are relative paths, so the folder and files resolve against the process's current
        /// working directory.
        /// </summary>
        public const string DefaultFolderName = "OSDConfig";
        public const string DefaultFileName = "OSDConfig\\OSDCloneData.json";
        public const string DefaultLogFile = "OSDConfig\\OSDCloneLog.json";

        /// <summary>
        /// Holds the same view-model instances as _lsLog, keyed by LogID; it is used to find an
        /// existing entry without a list scan and to keep generated IDs unique.
        /// </summary>
        private Dictionary<string, OSDLogVM> _dicLog;
        private List<OSDLogVM> _lsLog;

        public OSDFileHelper()
        {
            _dicLog = new Dictionary<string, OSDLogVM>();
            _lsLog = new List<OSDLogVM>();
        }

        /// <summary>
        /// Created on the first access of Instance; the Lazy constructor used here makes that
        /// creation thread-safe.
        /// </summary>
        private static readonly Lazy<OSDFileHelper> _lazy = new Lazy<OSDFileHelper>(() => new OSDFileHelper());
        public static OSDFileHelper Instance
        {
            get { return _lazy.Value; }
        }



        /// <summary>
        /// Returns only the entries that pass CheckLogValid, in file order, and also appends them
        /// to the cache. A missing file gives an empty list. A read or parse error is logged, and
        /// whatever was collected before it is returned.
        /// </summary>
        public List<OSDLogVM> LoadAllLog(string logFile = "")
        {
            if (logFile == "")
                logFile = DefaultLogFile;

            var lsResult = new List<OSDLogVM>();
            if (File.Exists(logFile) == false)
                return lsResult;

            try
            {
                var fileContent = File.ReadAllText(logFile);
                var lsModel = JsonConvert.DeserializeObject<List<OSDLogModel>>(fileContent);
                foreach (var m in lsModel)
                {
                    // Rejected entries are not cached, so the next SaveLog rewrites the file
                    // without them; this is how expired logs leave the file.
                    if (CheckLogValid(m) == false)
                        continue;

                    var vm = new OSDLogVM(m);
                    lsResult.Add(vm);
                    // Loaded logs are also indexed by ID, so a later SaveLog with the same ID
                    // moves it instead of inserting it again.
                    _lsLog.Add(vm);
                    if (string.IsNullOrEmpty(vm.LogID) == false)
                        _dicLog[vm.LogID] = vm;
                }
            }
            catch (Exception ex)
            {
                WriteLog("Load log file fail:" + ex.Message);
            }

            return lsResult;
        }

        /// <returns>會直接依新舊排序</returns>
        public List<OSDDataVM> LoadAllData(string dataFolder = "")
        {

            // Each file in the folder, except the log, is read as one OSDDataModel. The folder is
            // created first, so the enumeration does not fail when it is missing.
            if (dataFolder == "")
                dataFolder = DefaultFolderName;

            var lsResult = new List<OSDDataVM>();
            var files = new List<string>();
            try
            {
                Directory.CreateDirectory(dataFolder);
                files.AddRange(Directory.EnumerateFiles(dataFolder).ToList());
            }
            catch (Exception ex)
            {
                WriteLog("Create default folder fail on load data:" + ex.Message);
                return lsResult;
            }

            foreach (var p in files)
            {
                if (File.Exists(p) == false)
                    continue;

                // The check compares against the full relative DefaultLogFile path, so the log is
                // excluded when dataFolder is the default folder.
                if (p.Contains(DefaultLogFile))
                    continue;

                try
                {
                    var fileContent = File.ReadAllText(p);
                    var m = JsonConvert.DeserializeObject<OSDDataModel>(fileContent);
                    var vm = new OSDDataVM(m);
                    lsResult.Add(vm);
                }
                catch (Exception)
                {
                    WriteLog("Read files:" + p + " Failed.");
                }
            }

            // Sorted ascending by ExportTime, so the oldest export comes first.
            lsResult = lsResult.OrderBy(x => x.ExportTime).ToList();
            return lsResult;
        }


        /// <summary>
        /// An empty cache triggers a load first, so an empty or missing log file means a reload
        /// attempt on every call. Callers get a copy of the list.
        /// </summary>
        public List<OSDLogVM> GetLogList()
        {
            if (_lsLog.Count == 0)
                LoadAllLog("");
            return new List<OSDLogVM>(_lsLog);
        }

        /// <summary>
        /// Places vm at the front of the cache, then writes the whole cache to DefaultLogFile. An
        /// empty LogID gets a new GUID, retried until it is unused. A known LogID moves the cached
        /// instance, not the passed one, so the cached object's values are what get written. An
        /// unknown non-empty ID is added as it is. Returns false only if serializing or writing
        /// fails.
        /// </summary>
        public bool SaveLog(OSDLogVM vm)
        {
            if (_lsLog.Count == 0)
                LoadAllLog("");
            if (vm.LogID == "" || vm.LogID == null)
            {
                string newID = "";
                do// generate ID
                {
                    newID = System.Guid.NewGuid().ToString();
                } while (_dicLog.ContainsKey(newID) == true);
                vm.LogID = newID;
                _dicLog.Add(vm.LogID, vm);
                _lsLog.Insert(0, vm);
            }
            else
            {
                if (_dicLog.ContainsKey(vm.LogID))
                {
                    vm = _dicLog[vm.LogID];
                    _lsLog.Remove(vm);
                    _lsLog.Insert(0, vm);
                }
                else
                {
                    _dicLog.Add(vm.LogID, vm);
                    _lsLog.Insert(0, vm);
                }
            }

            var lsModels = new List<OSDLogModel>();
            foreach (var n in _lsLog)
            {
                lsModels.Add(n.GetModel());
            }
            try
            {
                var jsonData = JsonConvert.SerializeObject(lsModels);
                File.WriteAllText(DefaultLogFile, jsonData);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the model as JSON to dataFolder plus data.FileName, replacing any file of that
        /// name. Returns false, after logging, if the folder cannot be created or the write fails.
        /// </summary>
        public bool SaveData(OSDDataVM data, string dataFolder = "")
        {
            if (dataFolder == "")
                dataFolder = DefaultFolderName;

            #region 資料夾操作
            try
            {
                Directory.CreateDirectory(dataFolder);
            }
            catch (Exception ex)
            {
                WriteLog("Create folder fail:" + dataFolder + " " + ex.Message);
                return false;//就真的當掉啦
            }
            #endregion

            try
            {
                var newFile = Path.Combine(dataFolder, data.FileName);
                var jsonData = JsonConvert.SerializeObject(data.GetModel());
                File.WriteAllText(newFile, jsonData);
            }
            catch (Exception)
            {
                WriteLog("Save data fail:" + data.FileName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A file that does not exist counts as success. Returns false only when the folder cannot
        /// be created or the delete throws.
        /// </summary>
        public bool DeleteData(OSDDataVM vm, string dataFolder = "")
        {
            #region 資料夾操作
            if (dataFolder == "")
                dataFolder = DefaultFolderName;
            try
            {
                Directory.CreateDirectory(dataFolder);
            }
            catch (Exception ex)
            {
                WriteLog("Create folder failed on delete data:" + dataFolder + " " + ex.Message);
                return false;
            }
            #endregion

            try
            {
                var newFile = Path.Combine(dataFolder, vm.FileName);
                if (File.Exists(newFile))
                    File.Delete(newFile);
            }
            catch (Exception ex)
            {
                WriteLog("Delete data failed:" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decides whether a stored log is kept. A log that never started (both times MinValue) is
        /// dropped. A started but unfinished log is kept for 10 minutes: one started 15 minutes ago
        /// gives −15, below −10, so it is dropped. Finished logs are kept for 30 days: one finished
        /// 31 days ago gives −31, below −30, so it is dropped.
        /// </summary>
        private static bool CheckLogValid(OSDLogModel m)
        {
            var bResult = true;
            if (m.FinishTime == DateTime.MinValue)
            {
                if (m.StartTime == DateTime.MinValue)
                    bResult = false;
                else
                {
                    // 給沒有關閉的OSD功能 - 10分鐘的buffer期限
                    var OSD_SHUTDOWN_TIME_THRESHOLD = -10;

                    if ((m.StartTime - DateTime.Now).TotalMinutes < OSD_SHUTDOWN_TIME_THRESHOLD)
                        bResult = false;
                }
            }
            else
            {
                if ((m.FinishTime - DateTime.Now).TotalDays < -30)// 超過一定時間刪掉
                    bResult = false;
            }

            return bResult;
        }

        /// <summary>
        /// Adds a tag to the message and passes it to SingletonCmd's broadcast.
        /// </summary>
        private void WriteLog(string msg)
        {
            msg = "<MONITOR> <OSDFileHelper> " + msg;
            SingletonCmd.Instance.BroadcastMsg(msg);
        }
    }
}
