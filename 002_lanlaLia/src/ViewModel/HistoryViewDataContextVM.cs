/*
 * Backs a history view with two tabs: a command-history grid and a device error list, each shown
 * or collapsed by its tab flag. Changing the command-history type, date range or source index
 * reloads the log from HistoryManager, keeps entries within the range, sorts them newest first and
 * filters them by type. The error list reads a retention-period index from an XML file in the
 * working directory, turns it into a cutoff time and copies the matching entries of the first
 * group's ErrorColle. Both load methods return immediately unless their tab flag is true. The
 * export commands pass through ExecuteCommand, which calls the optional CommandAction callback and
 * then writes the shown rows to a CSV file chosen in a save dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Tool;
using lanlaLia.View;
using CsvHelper;

namespace lanlaLia.ViewModel
{
    public class HistoryViewDataContextVM : ViewModelBase
    {
        #region 成員宣告
        /// <summary>
        /// 歷史紀錄的tabItem切換
        /// </summary>
        private bool _isShowCommandHistory;
        /// <summary>
        /// Starts false, so the error list stays unloaded until its tab is first selected.
        /// </summary>
        private bool _isShowErrorList;

        /// <summary>
        /// 對應gridView的顯示
        /// </summary>
        private Visibility _commandHistoryVisibility;
        private Visibility _errorListVisibility;

        /// <summary>
        /// 指令類型
        /// </summary>
        private int _selectCommandHistoryTypeIndex;

        /// <summary>
        /// 搜尋日期範圍
        /// </summary>
        private DateTime _selectCommandHistoryFromDate;
        private DateTime _selectCommandHistoryToDate;

        /// <summary>
        /// 指令來源類型
        /// </summary>
        private int _selectCommandHistoryComeFromTypeIndex;

        /// <summary>
        /// 使用者選定的ComeFrom
        /// </summary>
        private HistorySelectComeFromItemVM _selectComeFromItem;
        private int _selectComeFromTypeIndex;

        /// <summary>
        /// 對應timer保留時間下拉式選單功能
        /// </summary>
        private int _selectErrorListPeriodIndex;

        /// <summary>
        /// 現在異常紀錄保留期限
        /// </summary>
        private DateTime _currentErrorListKeepDate;

        /// <summary>
        /// 檢查記錄檔檔名
        /// </summary>
        private const string ErrorListFileName = "mcsSettings.Error.xml";

        /// <summary>
        /// 該事件是否要顯示
        /// </summary>
        private bool _isVisible;

        /// <summary>
        /// Created on first access and cached, so bindings always receive the same command
        /// instance.
        /// </summary>
        private CommandBase _cmdExportCommandHistory;
        private CommandBase _cmdExportErrorList;

        #endregion

        #region 屬性

        /// <summary>
        /// Must be set before LoadErrorList runs, because that method reads the first entry of its
        /// Groups.
        /// </summary>
        public MainVM ParentVM { get; set; }

        public int SelectCommandHistoryTypeIndex
        {
            get
            {
                return _selectCommandHistoryTypeIndex;
            }
            set
            {
                // The reload runs only on a real change, so setting the same type index again does
                // not query the history again.
                if (_selectCommandHistoryTypeIndex != value)
                {
                    _selectCommandHistoryTypeIndex = value;
                    RaisePropertyChanged("SelectCommandHistoryTypeIndex");
                    
                    //重新讀取命令記錄
                    LoadCommandHistoryList();
                }
            }
        }

        public DateTime SelectCommandHistoryFromDate
        {
            get
            {
                return _selectCommandHistoryFromDate;
            }
            set
            {
                // The stored value is compared directly, so the start bound keeps the exact time
                // it was given and the range check includes entries at that instant.
                if (_selectCommandHistoryFromDate != value)
                {
                    _selectCommandHistoryFromDate = value;
                    RaisePropertyChanged("SelectCommandHistoryFromDate");
                    
                    //重新讀取命令記錄
                    LoadCommandHistoryList();
                }
            }
        }

        public DateTime SelectCommandHistoryToDate
        {
            get
            {
                return _selectCommandHistoryToDate;
            }
            set
            {
                //為使DatePicker起始之SelectedDate值取到時間點，因此更改之
                var dateTime = value.AddDays(1).AddSeconds(-1);
                
                // The comparison uses the shifted value, so choosing the same day again causes no
                // reload.
                if (_selectCommandHistoryToDate != dateTime)
                {
                    _selectCommandHistoryToDate = dateTime;
                    RaisePropertyChanged("SelectCommandHistoryToDate");
                    
                    //重新讀取命令記錄
                    LoadCommandHistoryList();
                }
            }
        }

        public int SelectCommandHistoryComeFromTypeIndex
        {
            get
            {
                return _selectCommandHistoryComeFromTypeIndex;
            }
            set
            {
                // Changing the source index reloads the list the same way as the other filters.
                if (_selectCommandHistoryComeFromTypeIndex != value)
                {
                    _selectCommandHistoryComeFromTypeIndex = value;
                    RaisePropertyChanged("SelectCommandHistoryComeFromTypeIndex");
                    
                    //重新讀取命令記錄
                    LoadCommandHistoryList();
                }
            }
        }

        public HistorySelectComeFromItemVM SelectComeFromItem
        {
            get
            {
                return _selectComeFromItem;
            }
            set
            {
                // Unlike the filter setters above, this one and SelectComeFromTypeIndex only raise
                // change notification and trigger no reload.
                if (_selectComeFromItem != value)
                {
                    _selectComeFromItem = value;
                    RaisePropertyChanged("SelectComeFromItem");
                }
            }
        }

        public int SelectComeFromTypeIndex
        {
            get
            {
                return _selectComeFromTypeIndex;
            }
            set
            {
                if (_selectComeFromTypeIndex != value)
                {
                    _selectComeFromTypeIndex = value;
                    RaisePropertyChanged("SelectComeFromTypeIndex");
                }
            }
        }

        /// <summary>
        /// 歷史紀錄的TabItem切換
        /// </summary>
        public bool IsShowCommandHistory
        {
            get
            {
                return _isShowCommandHistory;
            }
            set
            {
                if (_isShowCommandHistory != value)
                {
                    _isShowCommandHistory = value;
                    RaisePropertyChanged("IsShowCommandHistory");
                }
                // Visibility is assigned even when the flag did not change, so the grid's
                // visibility always follows the last value written.
                CommandHistoryVisibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 異常紀錄的TabItem切換
        /// </summary>
        public bool IsShowErrorList
        {
            get
            {
                return _isShowErrorList;
            }
            set
            {
                if (_isShowErrorList != value)
                {
                    _isShowErrorList = value;
                    RaisePropertyChanged("IsShowErrorList");
                }
                
                //如果現在沒有異常記錄，則去讀取之，並顯示該異常記錄
                if (_isShowErrorList && ErrorListLogColle.Count == 0)
                {
                    LoadErrorList();
                }
                ErrorListVisibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility CommandHistoryVisibility
        {
            get
            {
                return _commandHistoryVisibility;
            }
            set
            {
                if (_commandHistoryVisibility != value)
                {
                    _commandHistoryVisibility = value;
                    RaisePropertyChanged("CommandHistoryVisibility");
                }
            }
        }

        public Visibility ErrorListVisibility
        {
            get
            {
                return _errorListVisibility;
            }
            set
            {
                if (_errorListVisibility != value)
                {
                    _errorListVisibility = value;
                    RaisePropertyChanged("ErrorListVisibility");
                }
            }
        }

        /// <summary>
        /// 要選擇保留時間的下拉式選單
        /// </summary>
        public int SelectErrorListPeriodIndex
        {
            get
            {
                return _selectErrorListPeriodIndex;
            }
            set
            {
                // LoadErrorList also assigns this property; when the stored index differs from the
                // current one, this branch writes it back and runs a nested load, and the nested
                // call sees an equal value and goes no deeper.
                if (_selectErrorListPeriodIndex != value)
                {
                    _selectErrorListPeriodIndex = value;
                    RaisePropertyChanged("SelectErrorListPeriodIndex");
                    
                    //mcsSettings.Error.xml
                    var dataStr = _selectErrorListPeriodIndex.ToString();
                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(string));
                    var settings = new System.Xml.XmlWriterSettings() { Indent = true };
                    // The file name is relative, so it resolves against the process's current
                    // directory; the index is stored as a serialized string and any existing file
                    // is overwritten.
                    using (var writer = System.Xml.XmlWriter.Create(ErrorListFileName, settings))
                    {
                        serializer.Serialize(writer, dataStr);
                    }
                    
                    //重新讀取異常紀錄
                    LoadErrorList();
                }
            }
        }

        /// <summary>
        /// 現在異常紀錄保留期限
        /// </summary>
        public DateTime CurrentErrorListKeepDate
        {
            get
            {
                return _currentErrorListKeepDate;
            }
            set
            {
                if (_currentErrorListKeepDate != value)
                {
                    _currentErrorListKeepDate = value;
                    RaisePropertyChanged("CurrentErrorListKeepDate");
                }
            }
        }

        /// <summary>
        /// 在清除參數時，要更新畫面，才會剎到child的function
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// 所有指令歷史來源選擇
        /// </summary>
        public ObservableCollection<HistorySelectComeFromItemVM> SelectComeFromColle { get; set; }

        /// <summary>
        /// 使用者操作的指令歷史
        /// </summary>
        public ObservableCollection<HistoryComplexLogVM> CommandLogColle { get; set; }

        /// <summary>
        /// 異常清單
        /// </summary>
        public ObservableCollection<ErrorProjector> ErrorListLogColle { get; set; }

        #region Command
        public CommandBase CmdExportCommandHistory
        {
            get
            {
                return _cmdExportCommandHistory ?? (_cmdExportCommandHistory =
                           new CommandBase(x => ExecuteCommand("CmdExportCommandHistory"), null));
            }
        }

        public CommandBase CmdExportErrorList
        {
            get
            {
                return _cmdExportErrorList ?? (_cmdExportErrorList = new CommandBase(x => ExecuteCommand("CmdExportErrorList"), null));
            }
        }

        public Func<string, HistoryViewDataContextVM, bool> CommandAction { get; set; }

        private void ExecuteCommand(string cmdKey)
        {
            if (CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }

            switch (cmdKey)
            {
                case "CmdExportCommandHistory":
                    ExportCommandHistoryList();
                    break;
                case "CmdExportErrorList":
                    ExportErrorList();
                    break;
            }
        }
        #endregion

        #endregion

        public HistoryViewDataContextVM()
        {
            // Fields are set directly instead of through the properties, so construction triggers
            // no reload, no file write and no change notification.
            _isShowCommandHistory = true;
            _isShowErrorList = false;
            _isVisible = false;
            
            _commandHistoryVisibility = Visibility.Visible;
            _errorListVisibility = Visibility.Collapsed;

            _selectComeFromTypeIndex = 0;
            _selectCommandHistoryComeFromTypeIndex = 0;
            _selectCommandHistoryTypeIndex = 0;
            _selectErrorListPeriodIndex = 0;

            // Together these two values make the default range cover all of today, from midnight
            // to 23:59:59.
            _selectCommandHistoryFromDate = DateTime.Today;
            _selectCommandHistoryToDate = DateTime.Today.AddDays(1).AddSeconds(-1);
            
            //歷史命令記錄
            CommandLogColle = new ObservableCollection<HistoryComplexLogVM>();
            //指令歷史來源選擇ComboBox
            SelectComeFromColle = new ObservableCollection<HistorySelectComeFromItemVM>();
            ErrorListLogColle = new ObservableCollection<ErrorProjector>();
        }

        /// <summary>
        /// 讀取並顯示異常記錄檔---------------------------------開啟時讀取
        /// </summary>
        public void LoadErrorList()
        {
            // Returns without touching the list while the error tab is hidden, which is why
            // IsShowErrorList must be set before this method can fill anything.
            if (!IsShowErrorList) return;
            
            var groupVM = ParentVM.Groups[0] as GroupVM;
            var errors = groupVM.ErrorColle;
            // 讀取保留期限
            var period = "0";
            // The cutoff starts at the present moment; with no settings file the period stays "0",
            // which gives 15 days.
            var currentKeepDate = DateTime.Now;
            if (File.Exists(ErrorListFileName))
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(string));
                using (var reader = System.Xml.XmlReader.Create(ErrorListFileName))
                {
                    period = (string)serializer.Deserialize(reader);
                }
            }

            // A stored value that is not an integer makes int.Parse throw here; assigning a
            // differing index also rewrites the file and starts the nested load described in the
            // setter.
            SelectErrorListPeriodIndex = int.Parse(period);

            // Maps the index to the retention window: "0" is 15 days, "1" is 30, "2" is 60 and "3"
            // is 90. For example, "1" sets the cutoff to 30 days before now; any other string
            // leaves it at now, so only entries checked from this moment on would match.
            switch (period)
            {
                case "0":
                    currentKeepDate = currentKeepDate.AddDays(-15);
                    break;
                case "1":
                    currentKeepDate = currentKeepDate.AddDays(-30);
                    break;
                case "2":
                    currentKeepDate = currentKeepDate.AddDays(-60);
                    break;
                case "3":
                    currentKeepDate = currentKeepDate.AddDays(-90);
                    break;
            }

            CurrentErrorListKeepDate = currentKeepDate;

            // The list is cleared even when the group has no error collection, so a null
            // collection leaves the grid empty.
            ErrorListLogColle.Clear();

            //目前保留時間內的異常記錄
            if (errors != null)
            {
                // The cutoff is inclusive: an entry checked exactly at the cutoff time is kept.
                var errorList = errors.Where(p => p.CheckedTime >= currentKeepDate);
                foreach (var error in errorList)
                {
                    //過濾沒有發生錯誤的
                    if (error.StatusImage == "" && error.LampErrorImage == "" &&
                        error.FanErrorImage == "" && error.TempErrorImage == "")
                    {
                        continue;
                    }
                    // Each flag is written onto the shared error object itself as "True" when its
                    // image string is non-empty; for example, a non-empty StatusImage with the
                    // other three empty gives NetworkError "True" and the other three "False".
                    error.NetworkError = error.StatusImage == "" ? "False" : "True";
                    error.LampError = error.LampErrorImage == "" ? "False" : "True";
                    error.FanError = error.FanErrorImage == "" ? "False" : "True";
                    error.TemperatureError = error.TempErrorImage == "" ? "False" : "True";
                    ErrorListLogColle.Add(error);
                }
            }

            // The analytics event records the retention period string that was actually used for
            // the cutoff.
            var dic = new Dictionary<string, string>();
            dic.Add("Data", period);
            Analytics.WriteEvent(AnalyticsEvents.History_ShowErrorList, dic);
        }

        /// <summary>
        /// 讀取並顯示所有歷史命令記錄
        /// </summary>
        public void LoadCommandHistoryList()
        {
            // Does nothing while the command-history tab is hidden, so filter changes made on the
            // error tab do not rebuild this list.
            if (!IsShowCommandHistory) return;
            
            CommandLogColle.Clear();
            var readLogList = HistoryManager.GetComplexLogList();
            // Both date bounds are inclusive; the end bound is already the last second of its day
            // because of the ToDate setter.
            var matchFromDateList = readLogList.FindAll(x => x.ResponseTime >= SelectCommandHistoryFromDate && x.ResponseTime <= SelectCommandHistoryToDate);
            // Sorting happens before the type filter, and FindAll keeps list order, so the
            // filtered rows stay newest first.
            var sortNewToOldList = matchFromDateList.OrderByDescending(x => x.ResponseTime).ToList();

            //指令類型
            switch (SelectCommandHistoryTypeIndex)
            {
                case 1:
                    sortNewToOldList = sortNewToOldList.FindAll(
                        x => x.HistoryType == HistoryTypeEnum.Control
                    );
                    break;
                case 2:
                    sortNewToOldList = sortNewToOldList.FindAll(
                        x => x.HistoryType == HistoryTypeEnum.Message
                    );
                    break;
                case 3:
                    sortNewToOldList = sortNewToOldList.FindAll(
                        x => x.HistoryType == HistoryTypeEnum.SmartCalibration
                    );
                    break;
                case 4:
                    sortNewToOldList = sortNewToOldList.FindAll(
                        x => x.HistoryType == HistoryTypeEnum.Broadcast
                    );
                    break;
                case 5:
                    sortNewToOldList = sortNewToOldList.FindAll(
                        x => x.HistoryType == HistoryTypeEnum.OSDClone
                    );
                    break;
                case 6:
                    sortNewToOldList = sortNewToOldList.FindAll(
                        x => x.HistoryType == HistoryTypeEnum.OSDLock
                    );
                    break;
                case 7:
                    sortNewToOldList = sortNewToOldList.FindAll(
                        x => x.HistoryType == HistoryTypeEnum.Vioso
                    );
                    break;
            }

            // Items are added one at a time into the existing collection, so bound views keep the
            // same collection instance and get a notification for each row.
            foreach (var x in sortNewToOldList)
            {
                CommandLogColle.Add(x);
            }

            //確認記錄---指令記錄
            var dic = new Dictionary<string, string>();
            dic.Add("Data", SelectCommandHistoryTypeIndex.ToString());
            Analytics.WriteEvent(AnalyticsEvents.History_ShowCommandHistory, dic);
        }

        /// <summary>
        /// 匯出命令記錄
        /// </summary>
        public void ExportCommandHistoryList()
        {
            // The export event is recorded before the dialog opens, so it is logged even when the
            // user cancels.
            Analytics.WriteEvent(AnalyticsEvents.History_ExportCommandHistory, null);
            
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // The suggested name combines "history_" with the current day, month and year joined
            // by underscores.
            saveFileDialog.FileName = "history_" + DateTime.Now.ToString("dd_MM_yyy");
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = "Comma-Separated Values Files (*.csv)|*.csv";

            var result = saveFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no export.
            if (result == true)
            {
                // Save document
                var filePath = saveFileDialog.FileName;
                if (filePath == "") return;
                
                var extension = Path.GetExtension(saveFileDialog.FileName);
                // The extension check ignores case, so "LOG.CSV" is kept as it is while "log.txt"
                // becomes "log.txt.csv".
                if (extension.ToLower() != ".csv")
                {
                    filePath += ".csv";
                }

                // Rows are built from the collection as currently displayed, so the export follows
                // the active date and type filters.
                var savingCSVData = new List<dynamic>();
                foreach (var logVM in CommandLogColle)
                {
                    dynamic data = new System.Dynamic.ExpandoObject();
                    data.HistoryType = logVM.HistoryType;
                    data.ComeFromName = logVM.ComeFromName;
                    data.ScheduleName = logVM.ScheduleName;
                    data.Command = logVM.CommandText;
                    data.Creator = logVM.CreatorName;
                    data.ResponsTime = logVM.ResponseTimeText;

                    // IsSuccess is checked first, so an entry with both flags set is exported as
                    // "Success"; one with neither set becomes "Unknown".
                    if (logVM.IsSuccess)
                        data.Result = "Success";
                    else if(logVM.IsFail)
                        data.Result = "Fail";
                    else
                        data.Result = "Unknown";

                    savingCSVData.Add(data);
                }

                try
                {
                    // Invariant culture keeps number and date formatting in the CSV independent of
                    // the machine's regional settings.
                    var config = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture);
                    config.Encoding = Encoding.UTF8;

                    // The second argument false overwrites any existing file, and
                    // UTF8Encoding(true) writes a byte-order mark at the start of the file.
                    using (StreamWriter sw = new StreamWriter(filePath, false, new UTF8Encoding(true)))
                    {
                        using (var csvFile = new CsvWriter(sw, config, false))
                        {
                            // CsvHelper takes the columns for the dynamic rows from the
                            // ExpandoObject members, so the order of the assignments above sets
                            // the column order.
                            csvFile.WriteRecords(savingCSVData);
                        }
                    }

                    var strMsg =
                        (string)Application.Current.FindResource("str_Saved") +
                        " " +
                        (string)Application.Current.FindResource("str_Successfully");
                    MessageDialog.Show(strMsg);
                }
                catch (Exception e)
                {
                    var strMsg = e.Message;
                    MessageDialog.Show(strMsg);
                }
            }
        }

        /// <summary>
        /// 匯出異常清單
        /// </summary>
        public void ExportErrorList()
        {
            Analytics.WriteEvent(AnalyticsEvents.History_ExportErrorList, null);
            
            //要匯出的資料
            var errors = ErrorListLogColle;

            //匯出檔案格式
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            saveFileDialog.FileName = "errorlist_" + DateTime.Now.ToString("dd_MM_yyy");
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = "Comma-Separated Values Files (*.csv)|*.csv";

            //有指定指定路徑器的話才進行匯出
            var result = saveFileDialog.ShowDialog();
            if (result == true)
            {
                // Save document
                var filePath = saveFileDialog.FileName;
                if (filePath == "") return;
                
                var extension = Path.GetExtension(saveFileDialog.FileName);
                if (extension.ToLower() != ".csv")
                {
                    filePath += ".csv";
                }

                //這是用來裝要匯出csv的資料
                var savingCSVData = new List<dynamic>();

                foreach (var error in errors)
                {
                    dynamic data = new System.Dynamic.ExpandoObject();
                    data.DeviceName = error.Name;
                    data.IP = error.IpAddress;
                    data.Group = error.GroupName;
                    data.TimeStamp = error.CheckedTimeText;
                    // The four flags are computed again from the image strings with the same rule
                    // LoadErrorList uses, so the CSV matches what the grid shows.
                    data.NetworkError = error.StatusImage == "" ? "False" : "True";
                    data.LampError = error.LampErrorImage == "" ? "False" : "True";
                    data.FanError = error.FanErrorImage == "" ? "False" : "True";
                    data.TemperatureError = error.TempErrorImage == "" ? "False" : "True";
                    savingCSVData.Add(data);
                }

                try
                {
                    var config = new CsvHelper.Configuration.CsvConfiguration(CultureInfo.InvariantCulture);
                    config.Encoding = Encoding.UTF8;

                    using (StreamWriter sw = new StreamWriter(filePath, false, new UTF8Encoding(true)))
                    {
                        using (var csvFile = new CsvWriter(sw, config, false))
                        {
                            // The success message is shown inside the using blocks, after
                            // WriteRecords returns and before the writers are disposed.
                            csvFile.WriteRecords(savingCSVData);

                            var strMsg =
                                (string)Application.Current.FindResource("str_Saved") +
                                " " +
                                (string)Application.Current.FindResource("str_Successfully");
                            MessageDialog.Show(strMsg);
                        }
                    }
                }
                catch (Exception e)
                {
                    var strMsg = e.Message;
                    MessageDialog.Show(strMsg);
                }
            }
        }

        /// <summary>
        /// 多國語言更新
        /// </summary>
        public void UpdateMultiLanguage()
        {
            // Only rebuilds the command-history rows, and only while the view is flagged visible;
            // the error list is left as it is.
            if (IsVisible)
            {
                LoadCommandHistoryList();
            }
        }
    }
}
