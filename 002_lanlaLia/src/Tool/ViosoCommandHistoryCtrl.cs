/*
 * Keeps a newest-first list of device command history records in memory and persists the whole
 * list as one JSON array file. The constructor loads the file at once; loading sorts by SendTime,
 * fills in missing creator names from the current account and writes the result back. Each insert
 * adds at the front under a lock and rewrites the file, which is capped at 10000 records.
 */
using Newtonsoft.Json;
using lanlaLia.Interface;
using lanlaLia.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lanlaLia.Tool
{
  /// <summary>
  /// VIOSO指令歷史紀錄的控制
  /// </summary>
  public class ViosoCommandHistoryCtrl
  {
    private string _saveFilePath = "";
    private List<DeviceCommandHistoryModel> _historyList = null;
    private object _lockObj = new object();

    /// <summary>
    /// VIOSO指令歷史紀錄控制的建構
    /// </summary>
    /// <param name="saveFilePath">存取Path</param>
    public ViosoCommandHistoryCtrl(string saveFilePath)
    {
      _historyList = new List<DeviceCommandHistoryModel>();
      _saveFilePath = saveFilePath;
      LoadFile();
    }

    /// <summary>
    /// 由檔案讀入資料
    /// </summary>
    /// <param name="filePath">存取Path</param>
    /// <returns>資料</returns>
    public List<DeviceCommandHistoryModel> LoadFile(string filePath = "")
    {
      if (filePath == "")
      {
        filePath = _saveFilePath;
      }
      // The list is cleared first, so a missing file leaves an empty history rather than stale
      // records.
      _historyList.Clear();
      if (!File.Exists(filePath))
      {
        return _historyList;
      }
      try
      {
        string jsonData = File.ReadAllText(filePath);
        _historyList = JsonConvert.DeserializeObject<List<DeviceCommandHistoryModel>>(jsonData);
        _historyList = _historyList.OrderByDescending(x => x.SendTime).ToList();
        foreach (var one in _historyList)
        {
          if (one.CreatorName == null || one.CreatorName == "")
          {
            // Records without a creator are attributed to whoever is logged in at load time, and
            // the SaveFile below persists that choice.
            one.CreatorName = AccountManager.Instance.CurrentAccount.Username;
          }
        }
        SaveFile();
      }
      catch (Exception)
      {

        // Read and parse errors are rethrown, so a corrupt file makes the constructor throw.
        throw;
      }
      return _historyList;
    }

    /// <summary>
    /// 儲存檔案
    /// </summary>
    /// <param name="filePath">存取Path</param>
    public void SaveFile(string filePath = "")
    {
      if (filePath == "")
      {
        filePath = _saveFilePath;
      }
      try
      {
        if (!Directory.Exists(Path.GetDirectoryName(filePath)))
        {
          Directory.CreateDirectory(Path.GetDirectoryName(filePath));
        }
        // The list is newest first, so trimming from index 10000 drops the oldest records; for
        // example 10003 records lead to three removals, leaving indexes 0 to 9999.
        while (_historyList.Count > 10000)
        {
          _historyList.RemoveAt(10000);
        }
        string jsonData = JsonConvert.SerializeObject(_historyList);
        // Write errors are swallowed, so a failed save leaves memory updated and the file
        // unchanged with no signal to the caller.
        File.WriteAllText(filePath, jsonData);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// 插入歷史
    /// </summary>
    /// <param name="model">模型</param>
    public void InsertHistory(DeviceCommandHistoryModel model)
    {
      if (model == null) return;

      lock (_lockObj)
      {
        // Insert at index 0 keeps the newest-first order, assuming models arrive in time order.
        _historyList.Insert(0, model);
        SaveFile();
      }
    }

    /// <summary>
    /// 取得歷史清單
    /// </summary>
    /// <returns>回傳</returns>
    public List<DeviceCommandHistoryModel> GetHistoryList()
    {
      List<DeviceCommandHistoryModel> result = null;

      lock (_lockObj)
      {
        // The copy is taken under the lock so callers can enumerate it while other threads insert.
        result = new List<DeviceCommandHistoryModel>(_historyList);
      }
      return result;
    }

    /// <summary>
    /// 取得假資料清單
    /// </summary>
    /// <returns>回傳</returns>
    public List<DeviceCommandHistoryModel> GetDesignDataList()
    {
      // Adds ten generated records to the real history and saves them, not only to the returned
      // list.
      Random r = new Random();
      for (int i = 0; i < 10; i++)
      {
        DeviceCommandHistoryModel model = new DeviceCommandHistoryModel();
        model.DeviceName = "10.126.25.25";
        model.IP = model.DeviceName;
        model.DeviceType = DeviceTypeEnum.DeviceType.MivatixProjectorRS232;
        model.CommandType = Enums.DeviceCommandTypeEnum.Control;
        model.CommandKind = Enums.DeviceCommandKindEnum.PowerON;
        model.RawCommand = "~0000 1";
        model.CommandParam = "True";
        model.IsSuccess = true;
        model.IsFail = false;
        model.IsTimeout = false;
        // Random.Next excludes its upper bound, so each SendTime falls 1 to 59 minutes after a
        // point ten hours ago, and ResponseTime is one second later.
        var minutes = r.Next(1, 60);
        model.SendTime = DateTime.Now.AddHours(-10).AddMinutes(minutes);
        model.ResponseTime = DateTime.Now.AddHours(-10).AddMinutes(minutes).AddSeconds(1);
        InsertHistory(model);
      }
      SaveFile();
      var result = new List<DeviceCommandHistoryModel>(_historyList);
      return result;
    }
  }
}
