/*
 * Keeps the application's settings in one SettingsModel, shared through a lazily created singleton
 * and persisted as a single indented JSON file. LoadSettingFile reads the file and replaces the
 * in-memory model. It then rebuilds the typed schedule events inside group tags, and finally
 * merges fields from files written under another version code, rewriting the file when it does.
 * Getters hand callers fresh view-model collections or clones. Setters replace part of the model
 * and save the whole model at once. Load and save catch their exceptions and report them through
 * WriteLog instead of throwing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using lanlaLia.ViewModel;
using lanlaLia.Model;
using System.Windows;

namespace lanlaLia.Tool
{
    public class SettingsManager
    {
        /// <summary>
        /// A relative name, so it resolves against the process's current working directory.
        /// </summary>
        public const string DefaultFileName = "Settings.json";

        #region Singleton initial
        /// <summary>
        /// Lazy's default thread-safety mode runs the constructor once, even if Instance is first
        /// read from several threads at the same time.
        /// </summary>
        private static Lazy<SettingsManager> _lazy = new Lazy<SettingsManager>(() => new SettingsManager());
        public static SettingsManager Instance {
            get {
                return _lazy.Value;
            }
        }
        #endregion

        /// <summary>
        /// Needs a running WPF Application whose resources define this key; FindResource throws
        /// when the key is missing.
        /// </summary>
        private static string CurrentVersionCode => (string)System.Windows.Application.Current.FindResource("str_VersionCode");

        /// <summary>
        /// The single model every method reads and writes; a successful load replaces the whole
        /// object.
        /// </summary>
        private SettingsModel _model;

        /// <summary>
        /// Stamping the current version means a file first written from these defaults loads with a
        /// matching version, so MigrateModel skips it later.
        /// </summary>
        public SettingsManager()
        {
            this._model = new SettingsModel();
            this._model.Version = CurrentVersionCode;
        }

        #region Setting File
        /// <summary>
        /// An empty path means DefaultFileName. When the file is missing, the defaults stay in
        /// memory and no file is created.
        /// </summary>
        public void LoadSettingFile(string filePath = "")
        {
            if (filePath == "")
            {
                filePath = DefaultFileName;
            }

            try
            {
                if (!File.Exists(filePath))
                {
                    return;
                }

                string jsonStr = File.ReadAllText(filePath);
                // With NullValueHandling.Ignore, explicit JSON nulls are skipped, so those
                // properties keep the values SettingsModel gives them on construction.
                SettingsModel loadedModel = JsonConvert.DeserializeObject<SettingsModel>(jsonStr, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore,
                });

                // DeserializeObject yields null for input such as an empty file or a bare null
                // literal; the current model is then written over that file.
                if (loadedModel == null)
                {
                    WriteLog("Load", $"Invalid settings file, length:{jsonStr.Length}, keep current settings and rewrite the file.");
                    SaveSettingFile(filePath);
                    return;
                }

                // Assigned before the two steps below because both work on _model rather than on
                // loadedModel.
                _model = loadedModel;

                // 還原設定檔中的 group tag 的 schedule event 區塊，不然收取時會發生無法轉型的情況
                this.RevertGroupTagScheduleEvent(_model.GroupTagList);

                // Gets the raw text because keys with no matching SettingsModel property were
                // dropped during deserialization.
                MigrateSettingFile(jsonStr, filePath);
            }
            catch (Exception ex)
            {
                // An exception thrown after _model was assigned leaves the loaded model in place.
                WriteLog("Load", $"{ex.GetType().Name}: {ex.Message}");
            }
        }

        public void SaveSettingFile(string filePath = "")
        {
            if (filePath == "")
            {
                filePath = DefaultFileName;
            }

            try
            {
                // ReferenceLoopHandling.Ignore matters because each schedule's Comefrom points
                // back to the group tag that contains it.
                string jsonStr = JsonConvert.SerializeObject(_model, Formatting.Indented,
                    new JsonSerializerSettings
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    });
                // Writing a sibling .tmp file first means an exception during the write leaves the
                // existing settings file untouched.
                string tmpPath = filePath + ".tmp";
                File.WriteAllText(tmpPath, jsonStr);
                if (File.Exists(filePath))
                {
                    // File.Replace needs an existing destination, hence the Move branch for a
                    // first save. Passing null as the backup path keeps no backup copy.
                    File.Replace(tmpPath, filePath, null);
                }
                else
                {
                    File.Move(tmpPath, filePath);
                }
            }
            catch (Exception ex)
            {
                WriteLog("Save", $"{ex.GetType().Name}: {ex.Message}");
            }
        }
        #endregion

        #region Model to control section

        /// <summary>
        /// Rebuilds the list from each view model's GetModel in collection order, so the saved
        /// order follows the UI collection, then writes the file.
        /// </summary>
        public void UpdateFavoriteCommandList(ObservableCollection<FavoriteCommandVM> colle)
        {
            var commandList = new List<FavoriteCommandModel>();
            foreach (var vm in colle)
            {
                var model = vm.GetModel();
                commandList.Add(model);
            }

            _model.FavoriteCommandList = commandList;

            // Save
            SaveSettingFile();
        }

        /// <summary>
        /// Each call builds new view models over the stored model objects. A null
        /// FavoriteCommandList makes the foreach throw.
        /// </summary>
        public ObservableCollection<FavoriteCommandVM> GetFavoriteCommandColle()
        {
            var commandColle = new ObservableCollection<FavoriteCommandVM>();
            foreach (var model in _model.FavoriteCommandList)
            {
                var commandVM = new FavoriteCommandVM(model);

                commandColle.Add(commandVM);
            }

            return commandColle;
        }

        #region Class #2 GroupTag relative Function
        /// <summary>
        /// Same pattern as UpdateFavoriteCommandList: replace the whole list, then save.
        /// </summary>
        public void SaveGroupTagList(ObservableCollection<GroupTagVM> colle)
        {
            var groupTagList = new List<GroupTagModel>();
            foreach (var vm in colle)
            {
                var model = vm.GetModel();
                groupTagList.Add(model);
            }

            _model.GroupTagList = groupTagList;

            // Save
            SaveSettingFile();
        }

        /// <summary>
        /// Runs after load has turned schedule events into typed objects, so GroupTagVM receives
        /// concrete event types.
        /// </summary>
        public ObservableCollection<GroupTagVM> GetGroupTagColle()
        {
            var colle = new ObservableCollection<GroupTagVM>();
            foreach (var model in _model.GroupTagList)
            {
                var vm = new GroupTagVM(model);

                colle.Add(vm);
            }
            return colle;
        }
        #endregion Class #2 GroupTag relative Function

        #region Email Settings
        /// <summary>
        /// Returns a copy, so a caller's edits reach the model only through SaveEmailSettings.
        /// Returns null when no email settings exist.
        /// </summary>
        public EmailSettingsModel GetEmailSettings()
        {
            if (_model.EmailSettings == null)
            {
                return null;
            }
            return _model.EmailSettings.Clone();
        }
        public void SaveEmailSettings(EmailSettingsModel model)
        {
            // Stores the caller's object itself, not a copy.
            _model.EmailSettings = model;

            SaveSettingFile();
        }
        #endregion Email Settings

        #region Notices
        public bool GetLicenseExpiredNoticeShown()
        {
            return _model.IsLicenseExpiredNoticeShown;
        }

        /// <summary>
        /// Returning early on an unchanged value avoids a file write and a log line.
        /// </summary>
        public void SaveLicenseExpiredNoticeShown(bool isShown)
        {
            if (_model.IsLicenseExpiredNoticeShown == isShown)
            {
                return;
            }
            _model.IsLicenseExpiredNoticeShown = isShown;
            WriteLog("SaveLicenseExpiredNoticeShown", Convert.ToString(isShown));
            SaveSettingFile();
        }
        #endregion Notices


        #region CustomCommandList (OCHubCustomCommand)

        /// <summary>
        /// Returns null when the list is absent, otherwise a clone.
        /// </summary>
        public CustomCommandListModel GetOCHubCustomCommandList()
        {
            if (_model.OCHubCustomCommandList == null)
            {
                return null;
            }
            return _model.OCHubCustomCommandList.Clone();
        }

        public void SaveOCHubCustomCommandList(CustomCommandListModel model)
        {
            // Merges into the existing instance through Update instead of replacing it, so unlike
            // the getter this expects OCHubCustomCommandList to be non-null.
            _model.OCHubCustomCommandList.Update(model);
            SaveSettingFile();
        }
        #endregion CustomCommandList (OCHubCustomCommand)

        #region CustomCommandList (GeneralCustomCommand)

        public CustomCommandListModel GetGeneralCustomCommandList()
        {
            if (_model.GeneralCustomCommandList == null)
            {
                return null;
            }
            return _model.GeneralCustomCommandList.Clone();
        }

        /// <summary>
        /// Raised after SaveGeneralCustomCommandList, on the thread that saved: the custom command
        /// dialog's (UI) or the sign-in's download from OMSC (a pool thread).
        /// </summary>
        public event Action GeneralCustomCommandListSaved;

        /// <summary>
        /// The event fires after the save attempt whether or not the write succeeded, since
        /// SaveSettingFile swallows its errors.
        /// </summary>
        public void SaveGeneralCustomCommandList(CustomCommandListModel model)
        {
            _model.GeneralCustomCommandList = model;
            SaveSettingFile();
            GeneralCustomCommandListSaved?.Invoke();
        }
        #endregion CustomCommandList (GeneralCustomCommand)

        /// <summary>
        /// This property and the three below save only when the value actually changes.
        /// </summary>
        public bool IsTwentyFourFormat
        {
            get
            {
                return _model.IsTwentyFourFormat;
            }
            set
            {
                if (_model.IsTwentyFourFormat == value) return;

                _model.IsTwentyFourFormat = value;
                SaveSettingFile();
            }
        }

        public int TimeoutCountForReconnect
        {
            get
            {
                return _model.TimeoutCountForReconnect;
            }
            set
            {
                if (_model.TimeoutCountForReconnect == value) return;

                _model.TimeoutCountForReconnect = value;
                SaveSettingFile();
            }
        }

        public int RuntimeReminder
        {
            get
            {
                return _model.RuntimeReminder;
            }
            set
            {
                if (_model.RuntimeReminder == value) return;
                _model.RuntimeReminder = value;
                SaveSettingFile();
            }
        }

        /// <summary>
        /// Unlike the neighbouring properties, a change here is also logged.
        /// </summary>
        public bool IsBasicFeaturesMode
        {
            get => _model.IsBasicFeaturesMode;
            set
            {
                if (_model.IsBasicFeaturesMode == value) return;
                _model.IsBasicFeaturesMode = value;
                WriteLog("IsBasicFeaturesMode", Convert.ToString(value));
                SaveSettingFile();
            }
        }
        #endregion Model to control section

        #region Private function section
        /// <summary>
        /// Tags the message with the class and method name and sends it through
        /// SingletonCmd.Instance.BroadcastMsg.
        /// </summary>
        private void WriteLog(string method, string log)
        {
            string msg = $"<MONITOR> <SettingsManager> [{method}]:{log}";
            SingletonCmd.Instance.BroadcastMsg(msg);
        }

        /// <summary>
        /// 動態檢查並遷移設定檔版本，將檔中有、model無的欄位併入，model有、檔中無的欄位保留預設值。
        /// model本身已能併入「model有、檔中無」的欄位，故此函式目的為僅併入無法直接併入的欄位。
        /// </summary>
        private void MigrateSettingFile(string jsonStr, string filePath)
        {
            var currentVersion = CurrentVersionCode;
            // "(none)" is used only in the log line.
            var savedVersion = string.IsNullOrEmpty(_model.Version) ? "(none)" : _model.Version;

            // The ID is null in local mode or when any link in the user-information chain is null.
            var accountId = AccountManager.Instance.IsLocalMode ? null : AccountManager.OAMControl.CurrentUserInformation?.data?.accountId;
            if (!MigrateModel(_model, jsonStr, currentVersion, accountId)) return;

            // Logs the old and new version and the resulting notice flag, then rewrites the file
            // so the next load skips migration.
            WriteLog("MigrateSettingFile", $"{savedVersion} -> {_model.Version}, license notice shown:{_model.IsLicenseExpiredNoticeShown}");
            SaveSettingFile(filePath);
        }

        /// <summary>
        /// 將檔案中有、model無的欄位併入 model。
        /// 如果新增欄位需併入 IsLicenseExpiredNoticeShown 之外的欄位（即非 model 有、檔中無且可直接套用 model 預設值的欄位），則須修改此函式。
        /// </summary>
        /// <param name="model">目前的設定模型</param>
        /// <param name="jsonStr">設定檔原始 JSON 內容</param>
        /// <param name="currentVersion">程式當前版本號</param>
        /// <param name="accountId">目前登入的帳號 ID（無則為 null）</param>
        /// <returns>是否有進行遷移（有則需要 Save）</returns>
        internal static bool MigrateModel(SettingsModel model, string jsonStr, string currentVersion, string accountId)
        {
            // Any difference counts, not just a newer version. For example, file version X against
            // program version Y migrates, while Y against Y returns false and nothing is saved.
            if (model.Version == currentVersion) return false;

            // 併入：License 到期提示已顯示的帳號名單
            var savedAccounts = ReadLicenseExpiredNoticeShownAccounts(jsonStr, accountId);
            // A null result leaves the flag exactly as deserialized.
            if (savedAccounts.HasValue)
            {
                model.IsLicenseExpiredNoticeShown = savedAccounts.Value;
            }

            // 更新版本號
            model.Version = currentVersion;
            return true;
        }

        /// <summary>
        /// 直接從 JSON 讀取「License 到期提示已顯示的帳號名單」欄位是否存在且包含指定帳號 ID。
        /// 若欄位存在：若欄位值（清單）包含目前帳號 ID，視為已提示過，回傳 true；否則回傳 false。
        /// 若欄位不存在或不是清單：回傳 null（即不能視為已提示過）。
        /// 解析失敗時的例外由呼叫端 LoadSettingFile 的 try-catch 吸收並記錄。
        /// </summary>
        internal static bool? ReadLicenseExpiredNoticeShownAccounts(string jsonStr, string accountId)
        {
            // Parses the text a second time; malformed JSON throws here and is caught by
            // LoadSettingFile.
            var rootObj = JObject.Parse(jsonStr);
            // For example, with ["a1","b2"] stored, account "b2" gives true, while "c3" or a null
            // account gives false. A missing key, or a value that is not an array, gives null.
            if (!(rootObj["LicenseExpiredNoticeShownAccounts"] is JArray accounts))
            {
                return null;
            }
            return accountId != null && accounts.Any(x => (string)x == accountId);
        }

        //Class #2 GroupTag relative Function func
        private void RevertGroupTagScheduleEvent(List<GroupTagModel> gList)
        {
            // ScheduledEvent is deserialized as a plain object, so it arrives as a JSON object;
            // dynamic member access reads its fields, and an absent field reads as null.
            foreach (var g in gList) {
                // Groups with no schedules are skipped.
                if (g.ScheduleList == null) continue;
                foreach (var s in g.ScheduleList) {
                    // The back-reference is restored in memory here because it is never read back
                    // from the file.
                    s.Comefrom = g;  // 要填補，否則存到 Setting.json 的 ScheduleList 時可能會沒有內容
                    dynamic se = s.ScheduledEvent;  // 目前 ScheduleList 中的 ScheduledEvent 的類型是 object，所以要轉型（即用 dynamic）
                    // The concrete type is picked by which field exists: Days gives WeeklyEvent,
                    // otherwise Date gives OneTimeEvent, otherwise EveryDayEvent. For example,
                    // {Hours:8, Minutes:30, Date:...} becomes a OneTimeEvent at 8:30.
                    if (se.Days != null)
                    {
                        var ew = new WeeklyEvent();
                        ew.Hours = se.Hours;
                        ew.Minutes = se.Minutes;
                        ew.Days = se.Days.ToObject<bool[]>();  // 這一行是為了把彙整起來的 JArray 型態 (圖形介面顯示勾選時的內部類型) 轉回成 bool[]
                        s.ScheduledEvent = ew;
                        continue;
                    }
                    if (se.Date != null)
                    {
                        var eo = new OneTimeEvent();
                        eo.Hours = se.Hours;
                        eo.Minutes = se.Minutes;
                        eo.Date = se.Date.ToObject<DateTime>();  // 這一行是為了把 JSON 讀入的日期轉回成 DateTime
                        s.ScheduledEvent = eo;
                        continue;
                    }
                    {
                        var ee = new EveryDayEvent();
                        ee.Hours = se.Hours;
                        ee.Minutes = se.Minutes;
                        s.ScheduledEvent = ee;
                        continue;
                    }                    
                }
            }
        }
        #endregion Private function section
    }
}
