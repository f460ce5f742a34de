/*
 * Saves and loads one ViosoConfigModel as a JSON file through static methods, using a default path
 * inside the ViosoConfig folder when none is given. Failures are broadcast as monitor messages
 * instead of thrown: saving reports them by returning false, and loading returns a new default
 * model.
 */
using Newtonsoft.Json;
using lanlaLia.Model;
using System;
using System.IO;

namespace lanlaLia.Tool
{
  /// <summary>
  /// Vioso檔案存取
  /// </summary>
  public class ViosoFileHelper
  {
    #region Const
    /// <summary>
    /// Vioso使用的檔案資料夾
    /// </summary>
    public const string DefaultFolderName = "ViosoConfig";
    /// <summary>
    /// 預設的資料檔名
    /// </summary>
    public const string DefaultFileName = "ViosoConfig\\ViosoData.json";
    #endregion

    /// <summary>
    /// 儲存資料
    /// </summary>
    /// <param name="model">模型</param>
    /// <param name="filePath">Path</param>
    /// <returns>成功則回傳true<br/>不成功則回傳false</returns>
    public static bool SaveData(ViosoConfigModel model, string filePath = "")
    {
      // Unlike the other helpers here, null is treated like an empty path and replaced by the
      // default.
      if (filePath == "" || filePath == null)
      {
        filePath = DefaultFileName;
      }

      string folderPath = Path.GetDirectoryName(filePath);
      bool result = false;
      try
      {
        if (!Directory.Exists(folderPath))
        {
          // The folder is created on demand, so saving works on a first run before any folder
          // exists.
          Directory.CreateDirectory(folderPath);
        }
        string str = JsonConvert.SerializeObject(model);
        File.WriteAllText(filePath, str);
        result = true;
      }
      catch (Exception e)
      {
        string strError = "[SaveData] " + filePath + " Error:" + e.Message;
        LogWriteLine(strError);
      }
      return result;
    }

    /// <summary>
    /// 載入資料
    /// </summary>
    /// <param name="filePath">Path</param>
    /// <returns>回傳資料</returns>
    public static ViosoConfigModel LoadData(string filePath = "")
    {
      if (filePath == "" || filePath == null)
      {
        filePath = DefaultFileName;
      }
      // This default object is returned when the read or parse fails, for example when the file
      // does not exist yet, so callers get a fresh model instead of an exception.
      ViosoConfigModel result = new ViosoConfigModel();
      try
      {
        string value = File.ReadAllText(filePath);
        result = JsonConvert.DeserializeObject<ViosoConfigModel>(value);
      }
      catch (Exception e)
      {
        string strError = "[LoadData] " + filePath + " Error:" + e.Message;
        LogWriteLine(strError);
      }
      return result;
    }

    #region private
    private static void LogWriteLine(string msg)
    {
      var str = "<MONITOR> [ViosoFileHelper] " + msg;
      SingletonCmd.Instance.BroadcastMsg(str);
    }
    #endregion
  }
}
