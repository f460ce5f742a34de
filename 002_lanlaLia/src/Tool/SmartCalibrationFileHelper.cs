/*
 * Keeps smart calibration records of three data kinds, plus run logs, as one JSON file per record
 * in a folder, and mirrors each kind in memory as a dictionary keyed by ID for lookup and a list
 * for order. Initialize clears every cache, deletes files older than 30 days and sorts each
 * remaining file into a kind by the prefix found in its path before deserializing it. Each Save
 * overload assigns a GUID when the ID is empty, updates both collections and then writes the
 * record to a file named by prefix and start-time ticks. The list getters reload from disk when
 * their list is empty, while the GetLast and ID lookups only search what is already cached. A
 * hidden marker file in the same folder holds the remind setting.
 */
using Newtonsoft.Json;
using lanlaLia.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lanlaLia.Tool
{
  /// <summary>
  /// 智能校正使用的檔案存取Helper
  /// </summary>
  public class SmartCalibrationFileHelper
  {
    #region Singleton
    /// <summary>
    /// The second argument makes the Lazy thread-safe, so concurrent first calls to Instance build
    /// one shared helper; the constructor is still public, and any instance made through it has its
    /// own separate caches.
    /// </summary>
    private static readonly Lazy<SmartCalibrationFileHelper> _lazy = new Lazy<SmartCalibrationFileHelper>(() => new SmartCalibrationFileHelper(), true);
    public static SmartCalibrationFileHelper Instance
    {
      get { return _lazy.Value; }
    }
    #endregion

    #region Const
    /// <summary>
    /// 智能校正使用的檔案資料夾
    /// </summary>
    public const string DefaultFolderName = "SmartConfig";
    /// <summary>
    /// ActiveFocus資料的檔名前綴
    /// </summary>
    public const string DefaultFileNamePrefix_AF_Data = "B83259EE";
    /// <summary>
    /// ActiveColorUniformity資料的檔名前綴
    /// </summary>
    public const string DefaultFileNamePrefix_ACU_Data = "BC100559";
    /// <summary>
    /// CameraAutoTune資料的檔名前綴
    /// </summary>
    public const string DefaultFileNamePrefix_CA_Data = "FE0437F2";
    /// <summary>
    /// 日誌資料的檔名前綴
    /// </summary>
    public const string DefaultFileNamePrefix_Log = "A612FB51";
    /// <summary>
    /// 提示檔的檔名前綴
    /// </summary>
    public const string DefaultFileNamePrefix_Remind = "90579DAD";
    #endregion

    #region Member
    /// <summary>
    /// ActiveFocus資料的Dictionary結構
    /// </summary>
    private Dictionary<string, ActiveFocusDataModel> _afDataDic;
    /// <summary>
    /// ActiveFocus資料的List結構
    /// </summary>
    private List<ActiveFocusDataModel> _afDataList;
    /// <summary>
    /// ActiveColorUniformity資料的Dictionary結構
    /// </summary>
    private Dictionary<string, ACUDataModel> _acuDataDic;
    /// <summary>
    /// ActiveColorUniformity資料的List結構
    /// </summary>
    private List<ACUDataModel> _acuDataList;
    /// <summary>
    /// CameraAutoTune資料的Dictionary結構
    /// </summary>
    private Dictionary<string, CameraAutoTuneDataModel> _caDataDic;
    /// <summary>
    /// CameraAutoTune資料的List結構
    /// </summary>
    private List<CameraAutoTuneDataModel> _caDataList;
    /// <summary>
    /// Log的Dictionary結構
    /// </summary>
    private Dictionary<string, SmartCalibrationLogModel> _logDic;
    /// <summary>
    /// Log的List結構
    /// </summary>
    private List<SmartCalibrationLogModel> _logList;
    #endregion

    #region Constructor
    /// <summary>
    /// 建構智能校正使用的檔案存取Helper
    /// </summary>
    public SmartCalibrationFileHelper()
    {
      // Each kind keeps a dictionary and a list over the same model objects; every load and save
      // path adds to both, so the two must stay in step when code here is changed.
      _afDataDic = new Dictionary<string, ActiveFocusDataModel>();
      _afDataList = new List<ActiveFocusDataModel>();
      _acuDataDic = new Dictionary<string, ACUDataModel>();
      _acuDataList = new List<ACUDataModel>();
      _caDataDic = new Dictionary<string, CameraAutoTuneDataModel>();
      _caDataList = new List<CameraAutoTuneDataModel>();
      _logDic = new Dictionary<string, SmartCalibrationLogModel>();
      _logList = new List<SmartCalibrationLogModel>();
    }
    #endregion

    #region Method
    /// <summary>
    /// 初始化(讀檔)
    /// </summary>
    /// <param name="dataFolder">存放資料的資料夾路徑</param>
    public void Initialize(string dataFolder = "")
    {
      #region Default value
      // Only an empty string selects the default folder; null is not replaced, so CreateDirectory
      // below throws, the error is logged and no files are loaded, but the caches are still
      // cleared.
      if (dataFolder == "")
      {
        dataFolder = DefaultFolderName;
      }
      #endregion

      #region Get file path
      List<string> listFile = new List<string>();
      try
      {
        // CreateDirectory does nothing when the folder already exists, so on a first run this
        // yields an existing empty folder and an empty file list.
        Directory.CreateDirectory(dataFolder);
        listFile.AddRange(Directory.EnumerateFiles(dataFolder).ToList());
      }
      catch (Exception ex)
      {
        WriteLog("Create default folder on all:" + ex.Message);
      }
      #endregion

      #region Clear
      // Clearing happens after the listing, so a failed listing still leaves all caches empty
      // rather than holding stale data.
      _afDataDic.Clear();
      _afDataList.Clear();
      _acuDataDic.Clear();
      _acuDataList.Clear();
      _caDataDic.Clear();
      _caDataList.Clear();
      _logDic.Clear();
      _logList.Clear();
      #endregion

      foreach (string filePath in listFile)
      {
        #region Remove outdate file
        try
        {
          DateTime dateTimeOfFileCreate = File.GetCreationTime(filePath);
          // Age is measured from file creation time, not from any date inside the record; for
          // example a file created 31 days ago gives TotalDays of about 31, which is over 30, so
          // it is deleted.
          if ((DateTime.Now - dateTimeOfFileCreate).TotalDays > 30)
          {
            File.Delete(filePath);
          }
        }
        catch
        {
          // If the creation time cannot be read or the delete fails, the file is skipped entirely
          // and not loaded.
          continue;
        }
        #endregion

        #region Load data
        try
        {
          string jsonString = File.ReadAllText(filePath);
          // The prefix is matched anywhere in the full path, not only at the start of the file
          // name, and the checks run in this order, so the first prefix found decides the kind;
          // files matching none of the prefixes, such as the remind marker, are read but ignored.
          if (filePath.IndexOf(DefaultFileNamePrefix_AF_Data) >= 0)
          {
            ActiveFocusDataModel model = JsonConvert.DeserializeObject<ActiveFocusDataModel>(jsonString);
            // Dictionary.Add runs before the list add, so a record whose ID is null or already
            // loaded throws here, is logged below, and is left out of both collections; a file
            // whose JSON yields null fails the same way on model.ID.
            _afDataDic.Add(model.ID, model);
            _afDataList.Add(model);
          }
          else if (filePath.IndexOf(DefaultFileNamePrefix_ACU_Data) >= 0)
          {
            ACUDataModel model = JsonConvert.DeserializeObject<ACUDataModel>(jsonString);
            _acuDataDic.Add(model.ID, model);
            // Insert at index 0 reverses the enumeration order of the files, whereas ActiveFocus
            // records above are appended in enumeration order.
            _acuDataList.Insert(0, model);// 日期由新到舊排序
          }
          else if (filePath.IndexOf(DefaultFileNamePrefix_CA_Data) >= 0)
          {
            CameraAutoTuneDataModel model = JsonConvert.DeserializeObject<CameraAutoTuneDataModel>(jsonString);
            _caDataDic.Add(model.ID, model);
            _caDataList.Insert(0, model);// 日期由新到舊排序
          }
          else if (filePath.IndexOf(DefaultFileNamePrefix_Log) >= 0)
          {
            SmartCalibrationLogModel model = JsonConvert.DeserializeObject<SmartCalibrationLogModel>(jsonString);
            _logDic.Add(model.LogID, model);
            _logList.Insert(0, model);// 日期由新到舊排序
          }
        }
        catch (Exception ex)
        {
          WriteLog("Read file:" + ex.Message + " Path:" + filePath);
        }
        #endregion
      }
    }

    /// <summary>
    /// 取得ActiveFocusData在檔案中的清單
    /// </summary>
    /// <returns>沒資料則回傳空清單<br/>有資料則回傳資料清單</returns>
    public List<ActiveFocusDataModel> GetActiveFocusDataList()
    {
      // An empty list triggers a reload from the default folder on every call, so while nothing is
      // stored each call rereads the folder.
      if (_afDataList.Count == 0)
      {
        Initialize();
      }
      // A copy of the list is returned so callers can't reorder or change the cached list, though
      // the model objects themselves are shared.
      return new List<ActiveFocusDataModel>(_afDataList);
    }

    /// <summary>
    /// 依裝置ID來取得最後執行的ActiveFocus資料
    /// </summary>
    /// <param name="deviceID">裝置ID</param>
    /// <returns>其它裝置ID就回傳null和找不到就回傳null<br/>反則回傳ActiveFocus資料</returns>
    public ActiveFocusDataModel GetLastActiveFocusData(string deviceID)
    {
      ActiveFocusDataModel data = null;

      // Unlike the list getters, this does not call Initialize, so it only finds records already
      // loaded or saved in this process.
      List<ActiveFocusDataModel> listDesc = new List<ActiveFocusDataModel>(_afDataList);
      // Sorting a copy by EndTime leaves the cached list order untouched; OrderByDescending is
      // stable, so records with equal EndTime keep their list order.
      listDesc = listDesc.OrderByDescending(x => x.EndTime).ToList();
      // The newest record overall may belong to another device; this picks the newest one whose
      // DeviceID equals the argument, or null if none matches.
      data = listDesc.FirstOrDefault(x => (x.DeviceID == deviceID));

      return data;
    }

    /// <summary>
    /// 依裝置ID來取得最後執行的ACU資料
    /// </summary>
    /// <param name="deviceID">裝置ID</param>
    /// <returns>其它裝置ID就回傳null和找不到就回傳null<br/>反則回傳ACU資料</returns>
    public ACUDataModel GetLastACUData(string deviceID)
    {
      ACUDataModel data = null;

      List<ACUDataModel> listDesc = new List<ACUDataModel>(_acuDataList);
      listDesc = listDesc.OrderByDescending(x => x.EndTime).ToList();
      data = listDesc.FirstOrDefault(x => (x.DeviceID == deviceID));

      return data;
    }

    /// <summary>
    /// 依裝置ID來取得最後執行的CA資料
    /// </summary>
    /// <param name="deviceID">裝置ID</param>
    /// <returns>其它裝置ID就回傳null和找不到就回傳null<br/>反則回傳CA資料</returns>
    public CameraAutoTuneDataModel GetLastCAData(string deviceID)
    {
      CameraAutoTuneDataModel data = null;

      List<CameraAutoTuneDataModel> listDesc = new List<CameraAutoTuneDataModel>(_caDataList);
      listDesc = listDesc.OrderByDescending(x => x.EndTime).ToList();
      data = listDesc.FirstOrDefault(x => (x.DeviceID == deviceID));

      return data;
    }

    /// <summary>
    /// 取得執行過什麼步驟的執行歷史紀錄<br/>
    /// (ConsistencyAdjustAndFocusAndACU + ColorUniformityAndFocusAndACU + ActiveFocus + ActiveColorUniformity + CameraAutoTune)
    /// </summary>
    /// <returns>沒資料則回傳空清單<br/>有資料則回傳歷史紀錄</returns>
    public List<SmartCalibrationLogModel> GetLogList()
    {
      // Same lazy reload as the ActiveFocus list: an empty log list rereads the folder before the
      // copy is returned.
      if (_logList.Count == 0)
      {
        Initialize();
      }
      return new List<SmartCalibrationLogModel>(_logList);
    }

    /// <summary>
    /// 儲存SmartCalibrationLogModel
    /// </summary>
    /// <param name="log">SmartCalibrationLogModel主體</param>
    /// <returns>成功則回傳true<br/>不成功則回傳false</returns>
    public bool Save(SmartCalibrationLogModel log)
    {
      bool result = false;

      try
      {
        #region Save to memory
        // Null and empty IDs are both treated as new records and get a fresh key.
        if (log.LogID == "" || log.LogID == null)
        {
          string key = "";
          do
          {
            // The loop retries until the GUID is not already a key, so the later Add cannot throw
            // for a duplicate.
            key = Guid.NewGuid().ToString();
          } while (_logDic.ContainsKey(key));//避免Key相同
          log.LogID = key;
          _logDic.Add(key, log);
          _logList.Insert(0, log);// 日期由新到舊排序
        }
        else
        {
          // For a known ID the object already cached is moved to the front of the list, and that
          // cached object, not the argument, is the one serialized below.
          if (_logDic.ContainsKey(log.LogID))
          {
            log = _logDic[log.LogID];
            _logList.Remove(log);
            _logList.Insert(0, log);// 日期由新到舊排序
          }
          else
          {
            _logDic.Add(log.LogID, log);
            _logList.Insert(0, log);// 日期由新到舊排序
          }
        }
        #endregion

        #region Save to file
        // The file name uses StartTime ticks, not the ID, so two records with the same StartTime
        // map to the same file and the later write replaces the earlier one; the folder is always
        // DefaultFolderName, whatever folder Initialize was given.
        string savedFileName = DefaultFileNamePrefix_Log + log.StartTime.Ticks.ToString();
        savedFileName = Path.Combine(DefaultFolderName, savedFileName);
        string logStr = JsonConvert.SerializeObject(log);
        // Memory is updated before this write, so if writing fails the method returns false while
        // the record is already in the caches.
        File.WriteAllText(savedFileName, logStr);
        #endregion

        result = true;
      }
      catch (Exception)
      {
        // Any failure, including a null argument, is turned into false instead of being thrown.
        result = false;
      }
      return result;
    }

    /// <summary>
    /// 儲存ActiveFocusDataModel
    /// </summary>
    /// <param name="data">ActiveFocusDataModel主體</param>
    /// <returns>成功則回傳true<br/>不成功則回傳false</returns>
    public bool Save(ActiveFocusDataModel data)
    {
      bool result = false;

      try
      {
        #region Save to memory
        // Same flow as the log overload, with ID as the key and the ActiveFocus prefix in the file
        // name.
        if (data.ID == "" || data.ID == null)
        {
          string key = "";
          do
          {
            key = Guid.NewGuid().ToString();
          } while (_afDataDic.ContainsKey(key));//避免Key相同
          data.ID = key;
          _afDataDic.Add(data.ID, data);
          _afDataList.Insert(0, data);// 日期由新到舊排序
        }
        else
        {
          if (_afDataDic.ContainsKey(data.ID))
          {
            data = _afDataDic[data.ID];
            _afDataList.Remove(data);
            _afDataList.Insert(0, data);// 日期由新到舊排序
          }
          else
          {
            _afDataDic.Add(data.ID, data);
            _afDataList.Insert(0, data);// 日期由新到舊排序
          }
        }
        #endregion

        #region Save to file
        string savedFileName = DefaultFileNamePrefix_AF_Data + data.StartTime.Ticks.ToString();
        savedFileName = Path.Combine(DefaultFolderName, savedFileName);
        string logStr = JsonConvert.SerializeObject(data);
        File.WriteAllText(savedFileName, logStr);
        #endregion

        result = true;
      }
      catch (Exception)
      {
        result = false;
      }
      return result;
    }

    /// <summary>
    /// 儲存ACUDataModel
    /// </summary>
    /// <param name="data">ACUDataModel主體</param>
    /// <returns>成功則回傳true<br/>不成功則回傳false</returns>
    public bool Save(ACUDataModel data)
    {
      bool result = false;

      try
      {
        #region Save to memory
        // Same flow as the log overload, using the ACU dictionary, list and prefix.
        if (data.ID == "" || data.ID == null)
        {
          string key = "";
          do
          {
            key = Guid.NewGuid().ToString();
          } while (_acuDataDic.ContainsKey(key));//避免Key相同
          data.ID = key;
          _acuDataDic.Add(data.ID, data);
          _acuDataList.Insert(0, data);// 日期由新到舊排序
        }
        else
        {
          if (_acuDataDic.ContainsKey(data.ID))
          {
            data = _acuDataDic[data.ID];
            _acuDataList.Remove(data);
            _acuDataList.Insert(0, data);// 日期由新到舊排序
          }
          else
          {
            _acuDataDic.Add(data.ID, data);
            _acuDataList.Insert(0, data);// 日期由新到舊排序
          }
        }
        #endregion

        #region Save to file
        string savedFileName = DefaultFileNamePrefix_ACU_Data + data.StartTime.Ticks.ToString();
        savedFileName = Path.Combine(DefaultFolderName, savedFileName);
        string logStr = JsonConvert.SerializeObject(data);
        File.WriteAllText(savedFileName, logStr);
        #endregion

        result = true;
      }
      catch (Exception)
      {
        result = false;
      }
      return result;
    }

    /// <summary>
    /// 儲存CameraAutoTuneDataModel
    /// </summary>
    /// <param name="data">CameraAutoTuneDataModel主體</param>
    /// <returns>成功則回傳true<br/>不成功則回傳false</returns>
    public bool Save(CameraAutoTuneDataModel data)
    {
      bool result = false;

      try
      {
        #region Save to memory
        // Same flow as the log overload, using the CameraAutoTune dictionary, list and prefix.
        if (data.ID == "" || data.ID == null)
        {
          string key = "";
          do
          {
            key = Guid.NewGuid().ToString();
          } while (_caDataDic.ContainsKey(key));//避免Key相同
          data.ID = key;
          _caDataDic.Add(data.ID, data);
          _caDataList.Insert(0, data);// 日期由新到舊排序
        }
        else
        {
          if (_caDataDic.ContainsKey(data.ID))
          {
            data = _caDataDic[data.ID];
            _caDataList.Remove(data);
            _caDataList.Insert(0, data);// 日期由新到舊排序
          }
          else
          {
            _caDataDic.Add(data.ID, data);
            _caDataList.Insert(0, data);// 日期由新到舊排序
          }
        }
        #endregion

        #region Save to file
        string savedFileName = DefaultFileNamePrefix_CA_Data + data.StartTime.Ticks.ToString();
        savedFileName = Path.Combine(DefaultFolderName, savedFileName);
        string logStr = JsonConvert.SerializeObject(data);
        File.WriteAllText(savedFileName, logStr);
        #endregion

        result = true;
      }
      catch (Exception)
      {
        result = false;
      }
      return result;
    }

    /// <summary>
    /// 依DataID取得ActiveFocusDataModel
    /// </summary>
    /// <param name="model">ActiveFocusDataModel</param>
    /// <param name="dataID">DataID</param>
    /// <returns>沒有對應的DataID則回傳false<br/>反之則true</returns>
    public bool GetDataModelByDataID(ref ActiveFocusDataModel model, string dataID)
    {
      // The incoming value of model is ignored; on a miss TryGetValue sets it to null and returns
      // false, and a null dataID throws ArgumentNullException from the dictionary.
      return _afDataDic.TryGetValue(dataID, out model);
    }
    /// <summary>
    /// 依DataID取得ACUDataModel
    /// </summary>
    /// <param name="model">ACUDataModel</param>
    /// <param name="dataID">DataID</param>
    /// <returns>沒有對應的DataID則回傳false<br/>反之則true</returns>
    public bool GetDataModelByDataID(ref ACUDataModel model, string dataID)
    {
      return _acuDataDic.TryGetValue(dataID, out model);
    }

    /// <summary>
    /// 依DataID取得CameraAutoTuneDataModel
    /// </summary>
    /// <param name="model">CameraAutoTuneDataModel</param>
    /// <param name="dataID">DataID</param>
    /// <returns>沒有對應的DataID則回傳false<br/>反之則true</returns>
    public bool GetDataModelByDataID(ref CameraAutoTuneDataModel model, string dataID)
    {
      return _caDataDic.TryGetValue(dataID, out model);
    }

    /// <summary>
    /// 一鍵清除所有資料
    /// </summary>
    /// <param name="dataFolder">存放資料的資料夾路徑</param>
    public void ClearAll(string dataFolder = "")
    {
      #region Default value
      // As in Initialize, only an empty string is replaced by the default folder.
      if (dataFolder == "")
      {
        dataFolder = DefaultFolderName;
      }
      #endregion

      try
      {
        // The recursive delete removes every record file and the remind marker; Initialize then
        // recreates the empty folder and clears the caches.
        Directory.Delete(dataFolder, true);
        Initialize(dataFolder);
      }
      catch (Exception ex)
      {
        // If the delete fails, for example because the folder doesn't exist, Initialize is
        // skipped, so the in-memory caches keep their contents.
        WriteLog("Clear all error:" + ex.Message);
      }
    }

    /// <summary>
    /// 儲存是否要顯示智能校正使用的提醒
    /// </summary>
    /// <param name="dontShowAgain">標記為都不顯示</param>
    public void SetRemindShowSetting(bool dontShowAgain)
    {
      // The marker path is always in DefaultFolderName; its existence alone carries the setting
      // and the file stays empty.
      string showFilePath = Path.Combine(DefaultFolderName, DefaultFileNamePrefix_Remind);
      try
      {
        if (dontShowAgain)
        {
          // Close releases the handle File.Create opens, which must happen before the attributes
          // are set and before the file is used elsewhere.
          File.Create(showFilePath).Close();
          File.SetAttributes(showFilePath, FileAttributes.Hidden);
        }
        else
        {
          // File.Delete does not throw when the file is missing, so turning reminders back on when
          // they are already on is harmless.
          File.Delete(showFilePath);
        }
      }
      catch (Exception ex)
      {
        WriteLog("Set remind setting:" + ex.Message);
      }
    }

    /// <summary>
    /// 取得是否有要顯示智能校正使用的提醒
    /// </summary>
    /// <returns>有就真</returns>
    public bool GetRemindShowSetting()
    {
      string showFilePath = Path.Combine(DefaultFolderName, DefaultFileNamePrefix_Remind);
      // True means show the reminder, which is the case whenever the marker file is absent,
      // including before any setting was saved.
      return !File.Exists(showFilePath);
    }

    #endregion

    #region private
    /// <summary>
    /// Messages are tagged with this class name and broadcast through SingletonCmd rather than
    /// written to a file.
    /// </summary>
    private void WriteLog(string msg)
    {
      var str = $"<MONITOR> <SmartCalibrationFileHelper> {msg}";
      SingletonCmd.Instance.BroadcastMsg(str);
    }
    #endregion
  }
}
