/*
 * Keeps a newest-first list of device command history records in memory and persists it as a JSON
 * file. The constructor loads the file; LoadFile sorts records by send time (newest first), fills
 * empty creator names from the current account and writes the file back. The batch InsertHistory
 * overload classifies a raw command, first with PJLinkCommand.TryParseCommandLine and otherwise by
 * substring codes. It hands the command to a kind-specific helper that builds a record through
 * CreateCommandHistoryModel. Each record is then put at the front of the list, and the whole list
 * is rewritten under a lock after SaveFile trims it to 10000 entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using Newtonsoft.Json;

using lanlaLia.Enums;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.ViewModel;

namespace lanlaLia.Tool
{
    public class GroupCommandHistoryCtrl
    {
        /// <summary>
        /// Default file used whenever LoadFile or SaveFile is given an empty path.
        /// </summary>
        string _saveFilePath;

        /// <summary>
        /// Ordered newest first: LoadFile sorts it, and inserts go to index 0. LoadFile replaces
        /// this instance rather than only clearing it.
        /// </summary>
        System.Collections.Generic.List<DeviceCommandHistoryModel> _historyList;

        /// <summary>
        /// Taken by the single-record InsertHistory and by GetHistoryList. LoadFile, SaveFile and
        /// GetDesignDataList's own save and copy do not take it.
        /// </summary>
        object _lockObj = new object();

        #region <<<< Constructor >>>>

        public GroupCommandHistoryCtrl(string saveFilePath)
        {
            _historyList = new System.Collections.Generic.List<DeviceCommandHistoryModel>();
            _saveFilePath = saveFilePath;

            // Loading here means a read or JSON error thrown by LoadFile escapes the constructor.
            // A record without a creator needs AccountManager's current account at construction
            // time.
            LoadFile();

        }

        #endregion


        /// <summary>
        /// An empty filePath means the saved path. The list is cleared first, and the returned list
        /// is the internal one, not a copy.
        /// </summary>
        public List<DeviceCommandHistoryModel> LoadFile(string filePath = "")
        {
            if (filePath == "")
            {
                filePath = _saveFilePath;
            }

            _historyList.Clear();

            // A missing file leaves the list empty and writes nothing.
            if (!File.Exists(filePath))
            {
                return _historyList;
            }

            try
            {
                string fileContent = File.ReadAllText(filePath);
                // The ?? fallback covers content that deserializes to null, such as the JSON
                // literal null, so the list is never null after this.
                _historyList = JsonConvert.DeserializeObject< List<DeviceCommandHistoryModel>>(fileContent) ?? new List<DeviceCommandHistoryModel>();
                // 時間排序 - 大->小
                _historyList = _historyList.OrderByDescending(x => x.SendTime).ToList<DeviceCommandHistoryModel>();

                // 若沒有User，補pre現任登入者給歷程
                foreach (var item in _historyList)
                {
                    // A record saved with a null or empty creator takes the name of whoever is
                    // logged in when the file is loaded.
                    if (item.CreatorName == null || item.CreatorName == "")
                    {
                        item.CreatorName = AccountManager.Instance.CurrentAccount.Username;
                    }
                }
                
                // SaveFile is called with no argument, so the sorted and filled list goes to the
                // saved path even when filePath named another file.
                SaveFile();
            }
            catch (Exception ex)
            {
                // Read and parse errors are rethrown unchanged to the caller.
                throw;
            }

            return _historyList;
        }

        /// <summary>
        /// An empty path means the saved path. Every exception inside is swallowed, so a failed
        /// write leaves the old file and gives the caller no signal.
        /// </summary>
        public void SaveFile(string filePath = "")
        {
            if (filePath == "")
            {
                filePath = _saveFilePath;
            }

            try
            {
                // Creates the parent folder on the first save, so a fresh install needs no
                // existing directory.
                if (Directory.Exists(Path.GetDirectoryName(filePath)) == false)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }

                // Because the list is newest first, this drops the oldest entries from memory as
                // well as from the file. With 10003 entries, index 10000 is removed three times,
                // leaving 10000.
                while (_historyList.Count > 10000)
                {
                    _historyList.RemoveAt(10000);
                }

                // Json
                string objJson = JsonConvert.SerializeObject(_historyList);
                // The whole file is rewritten on every save, not appended.
                File.WriteAllText(filePath, objJson);

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// A null model is ignored. The record goes to the front by arrival order; the list is not
        /// re-sorted by SendTime until the next LoadFile.
        /// </summary>
        public void InsertHistory(DeviceCommandHistoryModel model)
        {
            if (model == null)
            {
                return;
            }

            // The save runs inside the lock, so concurrent inserts also serialize their file
            // writes.
            lock (_lockObj)
            {
                _historyList.Insert(0, model);
                SaveFile();
            }
        }

        #region <<<< Add Hisotry >>>>

        // 取出設備命令Parameter
        public string GetCommandParameter(string rawCmd)
        {
            // Stays empty unless the command starts with "~" and has a second space-separated
            // token. Example: "~0000 1" gives "1", "~0000" gives "", and "~00210 hello world"
            // gives "hello".
            string cmdParam = "";
            if (rawCmd != "" && rawCmd != null)
            {
                if (rawCmd.IndexOf("~") == 0)
                {
                    // PJLink command: RawCmd + Parameter
                    var li = rawCmd.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (li.Length > 1)
                    {
                        cmdParam = li[1];
                    }
                }
            }

            return cmdParam;
        }

        // Batch 專用
        public void InsertHistory(DeviceVM device, string rawCmd, string batchName, DateTime sendTime, DateTime responseTime, bool? result)
        {
            // This value drives the fallback routing below. It is replaced by the parser's
            // parameter when parsing succeeds.
            string cmdParam = GetCommandParameter(rawCmd);
            bool isON = false;

            // Only the exact token "1" counts as on; any other token, or none, means off.
            if (cmdParam == "1")
            {
                isON = true;
            }

            // <<<< Display Name, Type, Room >>>>
            var model = PJLinkCommand.TryParseCommandLine(rawCmd);
            // When the parser gives null, codes are tested top to bottom and the first match wins.
            // Example: "~0012 3" reaches the input-source branch with cmdParam "3".
            if (model == null)
            {
                // The trailing space in each code requires the code to be followed by a space, not
                // by more digits.
                if (rawCmd.IndexOf("~0000 ") >= 0)        // Power
                {
                    InsertPowerHistory(device, rawCmd, batchName, isON, sendTime, responseTime, result);
                    return;
                }
                else if ((rawCmd.IndexOf("~0002 ") >= 0) || (rawCmd.IndexOf("~0013 ") >= 0))     // AV Mute
                {
                    InsertAVMuteHistory(device, rawCmd, batchName, isON, sendTime, responseTime, result);
                    return;
                }
                else if ((rawCmd.IndexOf("~0003 ") >= 0) || (rawCmd.IndexOf("~0080 ") >= 0))     // Mute
                {
                    InsertMuteHistory(device, rawCmd, batchName, isON, sendTime, responseTime, result);
                    return;
                }
                else if (rawCmd.IndexOf("~0012 ") >= 0)        // Input Source
                {
                    InsertInputSourceHistory(device, rawCmd, batchName, cmdParam, sendTime, responseTime, result);
                    return;
                }
                else if (rawCmd.IndexOf("~00210 ") >= 0)        // Broadcast
                {
                    InsertSendBroadcastHistory(device, rawCmd, batchName, cmdParam, sendTime, responseTime, result);
                    return;
                }
                else if (rawCmd.IndexOf("~00140 74") >= 0 || rawCmd.IndexOf("~00140 20") >= 0)        // Stop Broadcast
                {
                    InsertStopBroadcastHistory(device, rawCmd, batchName, sendTime, responseTime, result);
                    return;
                }
                else
                {
                    // Any unmatched text, including a command without "~", is still recorded, as
                    // an unknown control command.
                    InsertUnknownHistory(device, rawCmd, batchName, sendTime, responseTime, result);
                    return;
                }
            }

            // Carriage returns are stripped so a trailing "\r" from the line does not break the
            // comparisons below.
            cmdParam = model.Parameter.Replace("\r", "");
            if (model.CommandBody == PJLinkEnumCommandBody.Power)
            {          // Power
                // Any parameter other than "1" is recorded as power off.
                if (cmdParam == "1")     // 检查 Param 是否为 1
                {
                    isON = true;
                }
                else
                {
                    isON = false;
                }

                InsertPowerHistory(device, rawCmd, batchName, isON, sendTime, responseTime, result);

            }else if(model.CommandBody == PJLinkEnumCommandBody.Mute)
            {

                // Under the Mute body, "20" and "21" are recorded as mute off and on. "30" and
                // "31" are recorded as AV mute off and on, and anything else as unknown.
                if (cmdParam == "20")     // 检查 Param 是否为 20
                {
                    InsertMuteHistory(device, rawCmd, batchName, false, sendTime, responseTime, result);
                }
                else if(cmdParam == "21")     // 检查 Param 是否为 21
                {
                    InsertMuteHistory(device, rawCmd, batchName, true, sendTime, responseTime, result);
                }
                else if (cmdParam == "30")     // 检查 Param 是否为 30
                {
                    InsertAVMuteHistory(device, rawCmd, batchName, false, sendTime, responseTime, result);
                }
                else if (cmdParam == "31")     // 检查 Param 是否为 31
                {
                    InsertAVMuteHistory(device, rawCmd, batchName, true, sendTime, responseTime, result);
                }
                else
                {
                    InsertUnknownHistory(device, rawCmd, batchName, sendTime, responseTime, result);
                }

            }
            else
            {
                // Parsed commands with any other body are recorded as unknown.
                InsertUnknownHistory(device, rawCmd, batchName, sendTime, responseTime, result);
            }
        }

        public void InsertUnknownHistory(DeviceVM device, string rawCmd, string batchName, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var history = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);

            // The raw command is kept in the record, but no parameter is recorded.
            history.CommandParam = "";
            history.CommandType = DeviceCommandTypeEnum.Control;
            history.CommandKind = DeviceCommandKindEnum.Unknown;

            InsertHistory(history);
        }

        public void InsertPowerHistory(DeviceVM device, string rawCmd, string batchName, bool isON, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var history = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);

            // CommandParam holds bool.ToString(), that is "True" or "False", not the device
            // parameter.
            history.CommandParam = isON.ToString();
            history.CommandType = DeviceCommandTypeEnum.Control;
            history.CommandKind = isON ? DeviceCommandKindEnum.PowerON : DeviceCommandKindEnum.PowerOFF;

            InsertHistory(history);
        }

        public void InsertAVMuteHistory(DeviceVM device, string rawCmd, string batchName, bool isON, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var history = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);

            history.CommandParam = isON.ToString();
            history.CommandType = DeviceCommandTypeEnum.Control;
            history.CommandKind = isON ? DeviceCommandKindEnum.AVMuteON : DeviceCommandKindEnum.AVMuteOFF;

            InsertHistory(history);
        }

        public void InsertMuteHistory(DeviceVM device, string rawCmd, string batchName, bool isON, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var history = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);

            history.CommandParam = isON.ToString();
            history.CommandType = DeviceCommandTypeEnum.Control;
            history.CommandKind = isON ? DeviceCommandKindEnum.MuteON : DeviceCommandKindEnum.MuteOFF;

            InsertHistory(history);
        }

        /// <summary>
        /// Recorded with an empty raw command and the MAC address as its parameter. The result is
        /// always success, and ResponseTime is overwritten with sendTime in place of
        /// DateTime.MinValue.
        /// </summary>
        public void InsertWOLHistory(DeviceVM device, string macAddr, string batchName, DateTime sendTime)
        {
            var history = CreateCommandHistoryModel(device, "", batchName, sendTime, DateTime.MinValue, true);

            history.CommandParam = macAddr;
            history.CommandType = DeviceCommandTypeEnum.Control;
            history.CommandKind = DeviceCommandKindEnum.WOL;
            history.ResponseTime = sendTime;

            InsertHistory(history);
        }

        /// <summary>
        /// From the batch path, sourceIdx is the second space-separated token of the command.
        /// </summary>
        public void InsertInputSourceHistory(DeviceVM device, string rawCmd, string batchName, string sourceIdx, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var history = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);

            history.CommandParam = sourceIdx;
            history.CommandType = DeviceCommandTypeEnum.Control;
            history.CommandKind = DeviceCommandKindEnum.InputSource;

            InsertHistory(history);
        }

        /// <summary>
        /// Typed as Message rather than Control. From the batch path, msg is only the second token,
        /// so "~00210 hello world" stores "hello".
        /// </summary>
        public void InsertSendBroadcastHistory(DeviceVM device, string rawCmd, string batchName, string msg, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var history = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);

            history.CommandParam = msg;
            history.CommandType = DeviceCommandTypeEnum.Message;
            history.CommandKind = DeviceCommandKindEnum.SendBroadcast;

            InsertHistory(history);
        }

        public void InsertStopBroadcastHistory(DeviceVM device, string rawCmd, string batchName, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var history = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);

            history.CommandParam = "";
            history.CommandType = DeviceCommandTypeEnum.Message;
            history.CommandKind = DeviceCommandKindEnum.StopBroadcast;

            InsertHistory(history);
        }

        /// <summary>
        /// The copy is made under the lock, so callers can enumerate it while inserts continue. The
        /// records inside are shared, not cloned.
        /// </summary>
        public List<DeviceCommandHistoryModel> GetHistoryList()
        {
            List<DeviceCommandHistoryModel> list = null;

            lock (_lockObj)
            {
                list = new List<DeviceCommandHistoryModel>(_historyList);
            }

            return list;
        }

        /// <summary>
        /// Produces ten sample power-on records. Because each goes through InsertHistory, they are
        /// saved into the real history file, and each insert rewrites that file.
        /// </summary>
        public List<DeviceCommandHistoryModel> GetDesignDataList()
        {
            Random rand = new Random();
            for (int i = 0; i < 10; i++)
            {
                var model = new DeviceCommandHistoryModel();
                model.DeviceName = "10.126.25.25";
                model.IP = model.DeviceName;
                model.DeviceType = Interface.DeviceTypeEnum.DeviceType.MivatixProjectorRS232;
                model.CommandType = DeviceCommandTypeEnum.Control;
                model.CommandKind = DeviceCommandKindEnum.PowerON;
                model.RawCommand = "~0000 1";
                model.CommandParam = "True";
                model.IsSuccess = true;
                model.IsFail = false;
                model.IsTimeout = false;

                // rand.Next(1, 60) returns 1 to 59. Each send time therefore falls within the hour
                // starting ten hours ago, with the response one second later.
                int r = rand.Next(1, 60);
                model.SendTime = DateTime.Now.AddHours(-10).AddMinutes(r);
                model.ResponseTime = DateTime.Now.AddHours(-10).AddMinutes(r).AddSeconds(1);

                InsertHistory(model);
            }

            // This extra save and the copy below run outside the lock.
            SaveFile();
            var li = new List<DeviceCommandHistoryModel>(_historyList);
            return li;
        }

        #region <<<< Private Method >>>>

        /// <summary>
        /// The caller must pass a non-null device, and an account must be logged in. Every record
        /// gets exactly one of its three status flags set: null becomes timeout, true becomes
        /// success, and false becomes fail.
        /// </summary>
        private DeviceCommandHistoryModel CreateCommandHistoryModel(DeviceVM device, string rawCmd, string batchName, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var history = new DeviceCommandHistoryModel();

            history.DeviceName = device.Name;
            history.BatchName = batchName;
            history.IP = device.IpAddress;
            history.DeviceType = device.DeviceType;
            history.RawCommand = rawCmd;
            history.SendTime = sendTime;
            history.ResponseTime = responseTime;
            // 紀錄操作者
            history.CreatorName = AccountManager.Instance.CurrentAccount.Username;

            if (result == null)
            {
                history.IsTimeout = true;
                history.IsSuccess = history.IsFail = false;
            }
            else if (result == true)
            {
                history.IsSuccess = true;
                history.IsFail = history.IsTimeout = false;
            }
            else
            {
                history.IsFail = true;
                history.IsSuccess = history.IsTimeout = false;
            }

            return history;
        }

        #endregion

        
        #endregion

    }
}
