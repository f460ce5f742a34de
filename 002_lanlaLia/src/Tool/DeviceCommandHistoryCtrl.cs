using Newtonsoft.Json;
using lanlaLia.Enums;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Keeps device command history newest first, capped at 10000 entries, and persisted as a JSON
    /// list at the path given to the constructor.
    /// </summary>
    public class DeviceCommandHistoryCtrl
    {
        #region Fields

        string _saveFilePath;

        List<DeviceCommandHistoryModel> _historyList;
        /// <summary>
        /// Guards inserts and snapshots; LoadFile and SaveFile do not take this lock themselves.
        /// </summary>
        object _lockObj = new object();

        #endregion Fields

        #region Constructors

        public DeviceCommandHistoryCtrl(string saveFilePath)
        {
            _historyList = new List<DeviceCommandHistoryModel>();

            _saveFilePath = saveFilePath;
            // Reads any existing file at once, so the constructor throws if the file holds invalid
            // JSON.
            LoadFile();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// An empty path means the constructor's path. The list is cleared first, so a missing file
        /// leaves an empty history rather than stale entries.
        /// </summary>
        public List<DeviceCommandHistoryModel> LoadFile(string filePath = "")
        {
            if (filePath == "")
            {
                filePath = _saveFilePath;
            }

            _historyList.Clear();

            if (!File.Exists(filePath))
            {
                return _historyList;
            }

            try
            {
                string text = File.ReadAllText(filePath);
                // An empty or "null" JSON file deserializes to null, which is replaced by an empty
                // list.
                _historyList = JsonConvert.DeserializeObject<List<DeviceCommandHistoryModel>>(text) ?? new List<DeviceCommandHistoryModel>();
                // Files may hold entries in any order; sorting by SendTime restores the
                // newest-first order that Insert(0) and the cap depend on.
                _historyList = _historyList.OrderByDescending(x => x.SendTime).ToList();

                foreach (var item in _historyList)
                {
                    // Older entries without a creator are stamped with the current user, which
                    // needs a logged-in account before the file is loaded.
                    if (item.CreatorName == null || item.CreatorName == "")
                    {
                        item.CreatorName = AccountManager.Instance.CurrentAccount.Username;
                    }
                }
                // Writes back the sorted, stamped and capped list to the default path, even when a
                // different path was read.
                SaveFile();
            }
            catch (Exception)
            {
                // Rethrows, so a read or parse error reaches the caller, unlike SaveFile, which
                // swallows all errors.
                throw;
            }

            return _historyList;
        }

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

                // The newest entries sit at the front, so trimming from index 10000 drops the
                // oldest. With 10003 entries, three removals leave 10000.
                while (_historyList.Count > 10000)
                {
                    _historyList.RemoveAt(10000);
                }

                var text = JsonConvert.SerializeObject(_historyList);
                // The whole file is rewritten on every insert; write errors are swallowed, so
                // history may silently stay unsaved.
                File.WriteAllText(filePath, text);
            }
            catch (Exception)
            {
            }
        }

        public void InsertHistory(DeviceCommandHistoryModel model)
        {
            if (model == null) return;

            lock (_lockObj)
            {
                _historyList.Insert(0, model);
                SaveFile();
            }
        }

        /// <summary>
        /// Returns the text after the first space only when the command starts with "~". "~0000 1"
        /// gives "1"; with no space, IndexOf gives -1, so the whole string comes back.
        /// </summary>
        public string GetCommandParameter(string rawCmd)
        {
            string cmdPara = "";
            if (rawCmd != "" && rawCmd != null)
            {
                if (rawCmd.IndexOf("~") == 0)
                {
                    int spaceIndex = rawCmd.IndexOf(" ");
                    cmdPara = rawCmd.Substring(spaceIndex + 1);
                }
            }
            return cmdPara;
        }

        /// <summary>
        /// Sorts a raw command into a history kind. Commands PJLinkCommand can parse are matched by
        /// body and parameter; all others are matched by their "~" prefix.
        /// </summary>
        public void InsertHistory(DeviceVM device, string rawCmd, DateTime sendTime, DateTime responseTime, bool? result)
        {
            // Get command parameter.
            string cmdPara = GetCommandParameter(rawCmd);
            bool isON = false;
            // Only the exact parameter "1" counts as on; any other value is logged as off.
            if (cmdPara == "1") isON = true;

            PJLinkCommand cmd = PJLinkCommand.TryParseCommandLine(rawCmd);
            if (cmd == null)
            {
                // The trailing space makes the match whole, so "~0000 " cannot match a longer
                // code. Order matters, because the first match wins.
                if (rawCmd.IndexOf("~0000 ") >= 0)
                {
                    InsertPowerHistory(device, rawCmd, isON, sendTime, responseTime, result);
                }
                else if (rawCmd.IndexOf("~0002 ") >= 0 || rawCmd.IndexOf("~0013 ") >= 0)
                {
                    InsertAVMuteHistory(device, rawCmd, isON, sendTime, responseTime, result);
                }
                else if (rawCmd.IndexOf("~0003 ") >= 0 || rawCmd.IndexOf("~0080 ") >= 0)
                {
                    InsertMuteHistory(device, rawCmd, isON, sendTime, responseTime, result);
                }
                else if (rawCmd.IndexOf("~0012 ") >= 0)
                {
                    InsertInputSourceHistory(device, rawCmd, cmdPara, sendTime, responseTime, result);
                }
                else if (rawCmd.IndexOf("~00210 ") >= 0)
                {
                    InsertSendBroadcastHistory(device, rawCmd, cmdPara, sendTime, responseTime, result);
                }
                else if (rawCmd.IndexOf("~00140 74") >= 0 || rawCmd.IndexOf("~00140 20") >= 0)
                {
                    InsertStopBroadcastHistory(device, rawCmd, sendTime, responseTime, result);
                }
                else
                {
                    InsertUnknownHistory(device, rawCmd, sendTime, responseTime, result);
                }
                
            }
            else
            {
                // Strips a trailing carriage return so the parameter compares equal to "1", "20"
                // and the like.
                cmdPara = cmd.Parameter.Replace("\r", "");

                if (cmd.CommandBody == PJLinkEnumCommandBody.Power)
                {
                    isON = cmdPara == "1" ? true : false;
                    InsertPowerHistory(device, rawCmd, isON, sendTime, responseTime, result);
                }
                else if (cmd.CommandBody == PJLinkEnumCommandBody.Mute)
                {
                    // Parameters 2x record audio mute and 3x record AV mute; the second digit
                    // gives off (0) or on (1).
                    if (cmdPara == "20")
                    {
                        InsertMuteHistory(device, rawCmd, false, sendTime, responseTime, result);
                    }
                    else if(cmdPara == "21")
                    {
                        InsertMuteHistory(device, rawCmd, true, sendTime, responseTime, result);
                    }
                    else if (cmdPara == "30")
                    {
                        InsertAVMuteHistory(device, rawCmd, false, sendTime, responseTime, result);
                    }
                    else if (cmdPara == "31")
                    {
                        InsertAVMuteHistory(device, rawCmd, true, sendTime, responseTime, result);
                    }
                    else
                    {
                        InsertUnknownHistory(device, rawCmd, sendTime, responseTime, result);
                    }
                }
                else
                {
                    InsertUnknownHistory(device, rawCmd, sendTime, responseTime, result);
                }
            }
        }

        public void InsertUnknownHistory(DeviceVM device, string rawCmd, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var model = CreateCommandHistoryModel(device, rawCmd, sendTime, responseTime, result);
            model.CommandParam = "";
            model.CommandType = DeviceCommandTypeEnum.Control;
            model.CommandKind = DeviceCommandKindEnum.Unknown;
            InsertHistory(model);
        }

        public void InsertPowerHistory( DeviceVM device, string rawCmd, bool isON, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var model = CreateCommandHistoryModel(device, rawCmd, sendTime, responseTime, result);
            model.CommandParam = isON.ToString();
            model.CommandType = DeviceCommandTypeEnum.Control;
            model.CommandKind = isON ? DeviceCommandKindEnum.PowerON : DeviceCommandKindEnum.PowerOFF;
            InsertHistory(model);
        }

        public void InsertAVMuteHistory(DeviceVM device, string rawCmd, bool isON, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var model = CreateCommandHistoryModel(device, rawCmd, sendTime, responseTime, result);
            model.CommandParam = isON.ToString();
            model.CommandType = DeviceCommandTypeEnum.Control;
            model.CommandKind = isON ? DeviceCommandKindEnum.AVMUTE_ON : DeviceCommandKindEnum.AVMUTE_OFF;
            InsertHistory(model);
        }

        public void InsertMuteHistory(DeviceVM device, string rawCmd, bool isON, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var model = CreateCommandHistoryModel(device, rawCmd, sendTime, responseTime, result);
            model.CommandParam = isON.ToString();
            model.CommandType = DeviceCommandTypeEnum.Control;
            model.CommandKind = isON ? DeviceCommandKindEnum.MUTE_ON : DeviceCommandKindEnum.MUTE_OFF;
            InsertHistory(model);
        }

        /// <summary>
        /// Wake-on-LAN gets no reply, so it is always logged as a success and its response time is
        /// set to the send time.
        /// </summary>
        public void InsertWOLHistory(DeviceVM device, string macAddr, DateTime sendTime)
        {
            var model = CreateCommandHistoryModel(device, "", sendTime, DateTime.MinValue, true);
            model.CommandParam = macAddr;
            model.CommandType = DeviceCommandTypeEnum.Control;
            model.CommandKind = DeviceCommandKindEnum.WOL;
            model.ResponseTime = sendTime;
            InsertHistory(model);
        }

        public void InsertInputSourceHistory(DeviceVM device, string rawCmd, string sourceIdx, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var model = CreateCommandHistoryModel(device, rawCmd, sendTime, responseTime, result);
            model.CommandParam = sourceIdx;
            model.CommandType = DeviceCommandTypeEnum.Control;
            model.CommandKind = DeviceCommandKindEnum.InputSource;
            InsertHistory(model);
        }

        public void InsertSendBroadcastHistory(DeviceVM device, string rawCmd, string msg, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var model = CreateCommandHistoryModel(device, rawCmd, sendTime, responseTime, result);
            model.CommandParam = msg;
            model.CommandType = DeviceCommandTypeEnum.Message;
            model.CommandKind = DeviceCommandKindEnum.SendBroadcast;
            InsertHistory(model);
        }

        public void InsertStopBroadcastHistory(DeviceVM device, string rawCmd, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var model = CreateCommandHistoryModel(device, rawCmd, sendTime, responseTime, result);
            model.CommandParam = "";
            model.CommandType = DeviceCommandTypeEnum.Message;
            model.CommandKind = DeviceCommandKindEnum.StopBroadcast;
            InsertHistory(model);
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate while inserts continue.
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
        /// Adds ten sample power-on entries to the real history and saves them to disk.
        /// </summary>
        public List<DeviceCommandHistoryModel> GetDesignDataList()
        {
            var random = new Random();
            for (int i = 0; i < 10; i++)
            {
                DeviceCommandHistoryModel model = new DeviceCommandHistoryModel();
                model.DeviceName = "10.126.25.25";
                model.IP = model.DeviceName;
                model.DeviceType = DeviceTypeEnum.DeviceType.MivatixProjectorRS232;
                model.CommandType = DeviceCommandTypeEnum.Control;
                model.CommandKind = DeviceCommandKindEnum.PowerON;
                model.RawCommand = "~0000 1";
                model.CommandParam = "True";
                model.IsSuccess = true;
                model.IsFail = false;
                model.IsTimeout = false;

                var addMinute = random.Next(1, 60);
                model.SendTime = DateTime.Now.AddHours(-10).AddMinutes(addMinute);
                model.ResponseTime = DateTime.Now.AddHours(-10).AddMinutes(addMinute).AddSeconds(1);
                InsertHistory(model);
            }

            SaveFile();

            var list = new List<DeviceCommandHistoryModel>(_historyList);
            return list;
        }

        /// <summary>
        /// Maps the tri-state result to exactly one flag: null means timeout, true means success,
        /// false means fail.
        /// </summary>
        DeviceCommandHistoryModel CreateCommandHistoryModel(DeviceVM device, string rawCmd, DateTime sendTime, DateTime responseTime, bool? result)
        {
            DeviceCommandHistoryModel model = new DeviceCommandHistoryModel();
            model.DeviceName = device.Name;
            model.IP = device.IpAddress;
            model.DeviceType = device.DeviceType;
            model.RawCommand = rawCmd;
            model.SendTime = sendTime;
            model.ResponseTime = responseTime;
            if (result == null)
            {
                model.IsTimeout = true;
                model.IsSuccess = model.IsFail = false;
            }
            else if ((bool)result)
            {
                model.IsSuccess = true;
                model.IsTimeout = model.IsFail = false;
            }
            else
            {
                model.IsFail = true;
                model.IsSuccess = model.IsTimeout = false;
            }
            model.CreatorName = AccountManager.Instance.CurrentAccount.Username;
            return model;
        }

        #endregion Methods
    }
}
