/*
 * Keeps a newest-first log of commands sent to devices and stores it on disk; one lock is shared
 * by inserts and GetHistoryList. The constructor loads the JSON file at the given path. Every
 * insert puts the entry at the front and rewrites the whole file, capped at 10000 entries. The
 * raw-command InsertHistory chooses a typed Insert*History helper, either from PJLinkCommand
 * parsing or, when that returns null, from substrings of the raw text. Each helper builds the
 * entry with CreateCommandHistoryModel, sets its kind and parameter, and passes it to the model
 * InsertHistory.
 */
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
    public class MapCommandHistoryCtrl
    {
        private string _saveFilePath;
        /// <summary>
        /// Kept newest first: LoadFile sorts by SendTime descending and inserts go to index 0,
        /// which is what lets SaveFile trim the tail as the oldest entries.
        /// </summary>
        private List<DeviceCommandHistoryModel> _historyList;
        /// <summary>
        /// Held by both InsertHistory overloads and by GetHistoryList's copy; LoadFile and SaveFile
        /// do not take it themselves.
        /// </summary>
        private Object _lockObj = new object();

        /// <summary>
        /// The file at saveFilePath is read, normalized and written back as soon as the object is
        /// constructed; a read or parse exception escapes from the constructor because LoadFile
        /// rethrows it.
        /// </summary>
        public MapCommandHistoryCtrl(string saveFilePath)
        {
            _historyList = new List<DeviceCommandHistoryModel>();
            _saveFilePath = saveFilePath;

            LoadFile("");
        }

        /// <summary>
        /// An empty filePath falls back to the save path. The list is replaced by the file's
        /// contents, sorted and given creator names, then saved to the save path rather than to
        /// filePath, so loading another file overwrites the save file with that file's contents.
        /// </summary>
        public List<DeviceCommandHistoryModel> LoadFile(string filePath = "") 
        {
            if (filePath == "")
                filePath = _saveFilePath;

            // Cleared first, so a missing file leaves an empty history instead of the previous
            // entries.
            _historyList.Clear();

            if (File.Exists(filePath) == false)
                return _historyList;

            try
            {
                var fileContent = File.ReadAllText(filePath);
                _historyList = JsonConvert.DeserializeObject<List<DeviceCommandHistoryModel>>(fileContent);
                // Sorting newest first restores the order that InsertHistory and the trim in
                // SaveFile rely on, whatever order the file stored.
                _historyList = _historyList.OrderByDescending(x => x.SendTime).ToList();

                foreach (var model in _historyList)
                {
                    // Entries without a creator are stamped with the account signed in at load
                    // time, and the SaveFile call below persists that.
                    if (model.CreatorName == null || model.CreatorName == "")
                    {
                        model.CreatorName = AccountManager.Instance.CurrentAccount.Username;
                    }
                }

                SaveFile("");
            }
            catch (Exception)
            {
                throw;
            }

            return _historyList;
        }

        public void SaveFile(string filePath = "") 
        {
            if (filePath == "")
                filePath = _saveFilePath;

            // Any exception while creating the folder or writing is caught and dropped, so callers
            // get no sign that the file was not written.
            try
            {
                // Path.GetDirectoryName gives the file's folder; creating it lets the write
                // succeed when the folder does not exist yet.
                if (Directory.Exists(Path.GetDirectoryName(filePath)) == false)
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                // Removes the oldest entries past the cap: with 10003 entries, index 10000 is
                // removed three times, leaving the newest 10000.
                while (_historyList.Count > 10000)
                    _historyList.RemoveAt(10000);

                var jsonData = JsonConvert.SerializeObject(_historyList);
                File.WriteAllText(filePath, jsonData);
            }
            catch (Exception)
            {
            }
        }

        public void InsertHistory(DeviceCommandHistoryModel model)
        {
            // Null models are ignored without error.
            if (model == null) return;
            
            lock (_lockObj)
            {
                _historyList.Insert(0, model);// 從 0 開始插入新的
                // Saving inside the lock keeps two inserts from writing the file at the same time
                // from a list that is being changed.
                SaveFile("");
            }
        }

        /// <summary>
        /// Returns the second space-separated token only when rawCmd starts with "~". For "~0000 1"
        /// it returns "1", and for "~0012  3" the empty entries are dropped, so it returns "3".
        /// Null, empty or non-tilde input gives "".
        /// </summary>
        public string GetCommandParameter(string rawCmd)
        {
            string param = "";
            if (rawCmd != null && rawCmd != "" && rawCmd.IndexOf("~") == 0)
            {
                var ls = rawCmd.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (ls.Length > 1)
                    param = ls[1];
            }
            return param;
        }
        /// <summary>
        /// Records a raw command through the matching typed helper. When
        /// PJLinkCommand.TryParseCommandLine returns null, the raw text is matched against code
        /// patterns in a fixed order and the first match wins. Otherwise the parsed CommandBody and
        /// Parameter decide. Anything unmatched is recorded as Unknown.
        /// </summary>
        public void InsertHistory(DeviceVM device, string rawCmd, string batchName, DateTime sendTime, DateTime responseTime, bool? result)
        {
            string param = GetCommandParameter(rawCmd);

            // On/off flag for the substring branch: true only when the parameter is exactly "1".
            // So "~0000 1" logs PowerON, while "~0000 0" or a missing parameter logs PowerOFF.
            var b = false;
            if (param == "1")
                b = true;
            else
                b = false;

            var cmd = PJLinkCommand.TryParseCommandLine(rawCmd);
            if (cmd == null)
            {
                // IndexOf >= 0 matches the pattern anywhere in the text, not only at the start.
                // The trailing space in each pattern means "~0000 " matches "~0000 1" but not
                // "~00001".
                if (rawCmd.IndexOf("~0000 ") >= 0)
                    InsertPowerHistory(device, rawCmd, batchName, b, sendTime, responseTime, result);
                else if (rawCmd.IndexOf("~0002 ") >= 0 ||
                         rawCmd.IndexOf("~0013 ") >= 0)
                    InsertAVMuteHistory(device, rawCmd, batchName, b, sendTime, responseTime, result);
                else if (rawCmd.IndexOf("~0003 ") >= 0 ||
                         rawCmd.IndexOf("~0080 ") >= 0)
                    InsertMuteHistory(device, rawCmd, batchName, b, sendTime, responseTime, result);
                else if (rawCmd.IndexOf("~0012 ") >= 0)
                    InsertInputSourceHistory(device, rawCmd, batchName, param, sendTime, responseTime, result);
                else if (rawCmd.IndexOf("~00210 ") >= 0)
                {
                    // Only the first word after the code reaches the helper as the message, so
                    // "~00210 hello world" stores "hello".
                    InsertSendBroadcastHistory(device, rawCmd, batchName, param, sendTime, responseTime, result);
                }
                else if (rawCmd.IndexOf("~00140 74") >= 0 ||
                         rawCmd.IndexOf("~00140 20") >= 0)
                {
                    // Reached for "~00140 74" or "~00140 20" anywhere in the text; no parameter is
                    // stored for these.
                    InsertStopBroadcastHistory(device, rawCmd, batchName, sendTime, responseTime, result);
                }
                else
                    InsertUnknownHistory(device, rawCmd, batchName, sendTime, responseTime, result);
            }
            else
            {
                // Carriage returns are removed from the parsed parameter before the comparisons,
                // so "1\r" still counts as "1".
                param = cmd.Parameter.Replace("\r", "");

                if (cmd.CommandBody == PJLinkEnumCommandBody.Power)
                {
                    b = (param == "1");

                    InsertPowerHistory(device, rawCmd, batchName, b, sendTime, responseTime, result);
                }
                else if (cmd.CommandBody == PJLinkEnumCommandBody.Mute)
                {
                    // Mute parameters split into audio mute (20 off, 21 on) and AV mute (30 off,
                    // 31 on); any other value falls through to Unknown.
                    if (param == "20")
                    {
                        InsertMuteHistory(device, rawCmd, batchName, false, sendTime, responseTime, result);
                    }
                    else if (param == "21")
                    {
                        InsertMuteHistory(device, rawCmd, batchName, true, sendTime, responseTime, result);
                    }
                    else if (param == "30")
                    {
                        InsertAVMuteHistory(device, rawCmd, batchName, false, sendTime, responseTime, result);
                    }
                    else if (param == "31")
                    {
                        InsertAVMuteHistory(device, rawCmd, batchName, true, sendTime, responseTime, result);
                    }
                    else
                        InsertUnknownHistory(device, rawCmd, batchName, sendTime, responseTime, result);
                }
                else
                {
                    InsertUnknownHistory(device, rawCmd, batchName, sendTime, responseTime, result);
                }
            }
        }

        #region Power
        /// <summary>
        /// Stores an empty parameter and the Unknown kind, so only RawCommand shows what was sent.
        /// </summary>
        public void InsertUnknownHistory(DeviceVM device, string rawCmd, string batchName, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var m = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);
            m.CommandParam = "";
            m.CommandType = DeviceCommandTypeEnum.Control;
            m.CommandKind = DeviceCommandKindEnum.Unknown;

            InsertHistory(m);
        }

        /// <summary>
        /// The parameter is stored as bool.ToString(), which gives "True" or "False"; the AV mute
        /// and mute helpers below follow the same pattern.
        /// </summary>
        public void InsertPowerHistory(DeviceVM device, string rawCmd, string batchName, bool isON, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var m = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);
            m.CommandParam = isON.ToString();
            m.CommandType = DeviceCommandTypeEnum.Control;
            m.CommandKind = isON ? DeviceCommandKindEnum.PowerON : DeviceCommandKindEnum.PowerOFF;

            InsertHistory(m);
        }
        public void InsertAVMuteHistory(DeviceVM device, string rawCmd, string batchName, bool isON, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var m = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);
            m.CommandParam = isON.ToString();
            m.CommandType = DeviceCommandTypeEnum.Control;
            m.CommandKind = isON ? DeviceCommandKindEnum.AVMuteON : DeviceCommandKindEnum.AVMuteOFF;

            InsertHistory(m);
        }
        public void InsertMuteHistory(DeviceVM device, string rawCmd, string batchName, bool isON, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var m = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);
            m.CommandParam = isON.ToString();
            m.CommandType = DeviceCommandTypeEnum.Control;
            m.CommandKind = isON ? DeviceCommandKindEnum.MuteON : DeviceCommandKindEnum.MuteOFF;

            InsertHistory(m);
        }

        /// <summary>
        /// WOL entries carry no raw command and are always marked successful, with the MAC address
        /// as the parameter.
        /// </summary>
        public void InsertWOLHistory(DeviceVM device, string macAddr, string batchName, DateTime sendTime)
        {
            var m = CreateCommandHistoryModel(device, "", batchName, sendTime, DateTime.MinValue, true);
            m.CommandParam = macAddr;
            m.CommandType = DeviceCommandTypeEnum.Control;
            m.CommandKind = DeviceCommandKindEnum.WOL;

            m.ResponseTime = sendTime;// 因為這個指令不會有回傳, 所以計會與送出時間相同

            InsertHistory(m);
        }


        /// <summary>
        /// sourceIdx is stored as given; on the raw-command path it is the second token, for
        /// example "3" for "~0012 3".
        /// </summary>
        public void InsertInputSourceHistory(DeviceVM device, string rawCmd, string batchName, string sourceIdx, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var m = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);
            m.CommandParam = sourceIdx;
            m.CommandType = DeviceCommandTypeEnum.Control;
            m.CommandKind = DeviceCommandKindEnum.InputSource;

            InsertHistory(m);
        }

        /// <summary>
        /// A Message-type entry whose parameter is the text passed in as msg.
        /// </summary>
        public void InsertSendBroadcastHistory(DeviceVM device, string rawCmd, string batchName, string msg, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var m = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);
            m.CommandParam = msg;
            m.CommandType = DeviceCommandTypeEnum.Message;
            m.CommandKind = DeviceCommandKindEnum.SendBroadcast;

            InsertHistory(m);
        }

        public void InsertStopBroadcastHistory(DeviceVM device, string rawCmd, string batchName, DateTime sendTime, DateTime responseTime, bool? result)
        {
            var m = CreateCommandHistoryModel(device, rawCmd, batchName, sendTime, responseTime, result);
            m.CommandParam = "";
            m.CommandType = DeviceCommandTypeEnum.Message;
            m.CommandKind = DeviceCommandKindEnum.StopBroadcast;

            InsertHistory(m);
        }


        #endregion


        /// <summary>
        /// The new list holds the same model objects, so callers can enumerate it while inserts
        /// continue, but editing an entry changes the stored one.
        /// </summary>
        public List<DeviceCommandHistoryModel> GetHistoryList()
        {
            List<DeviceCommandHistoryModel> ls = null;
            lock (_lockObj)
            {
                ls = new List<DeviceCommandHistoryModel>(_historyList);
            }
            return ls;
        }


        /// <summary>
        /// Adds ten sample PowerON entries to the live history, with send times between about 9 and
        /// 10 hours ago (v is 1 to 59 minutes added to minus 10 hours). It then saves them to the
        /// save file and returns a copy of the list.
        /// </summary>
        public List<DeviceCommandHistoryModel> GetDesignDataList()
        {
            #region Test Data
            Random r = new Random();
            for (int i = 0; i < 10; i++)
            {
                DeviceCommandHistoryModel m1 = new DeviceCommandHistoryModel();
                m1.DeviceName = "10.126.25.25";
                m1.IP = m1.DeviceName;
                m1.DeviceType = Interface.DeviceTypeEnum.DeviceType.MivatixProjectorRS232;
                m1.CommandType = DeviceCommandTypeEnum.Control;
                m1.CommandKind = DeviceCommandKindEnum.PowerON;
                m1.RawCommand = "~0000 1";
                m1.CommandParam = "True";
                m1.IsSuccess = true;
                m1.IsFail = false;
                m1.IsTimeout = false;

                var v = r.Next(1, 60);
                m1.SendTime = DateTime.Now.AddHours(-10).AddMinutes(v);
                m1.ResponseTime = DateTime.Now.AddHours(-10).AddMinutes(v).AddSeconds(1);

                InsertHistory(m1);
            }

            SaveFile("");

            #endregion
            var arResult = new List<DeviceCommandHistoryModel>(_historyList);
            return arResult;
        }


        #region private Functions
        /// <summary>
        /// Fills the fields shared by all helpers from the device and the signed-in account. The
        /// result maps to exactly one status flag: null is a timeout, true a success and false a
        /// failure.
        /// </summary>
        private DeviceCommandHistoryModel CreateCommandHistoryModel(DeviceVM device, string rawCmd, string batchName, DateTime sendTime, DateTime responseTime, bool? result)
        {
            DeviceCommandHistoryModel m = new DeviceCommandHistoryModel();
            m.DeviceName = device.Name;
            m.BatchName = batchName;
            m.IP = device.IpAddress;
            m.DeviceType = device.DeviceType;
            m.RawCommand = rawCmd;
            m.SendTime = sendTime;
            m.ResponseTime = responseTime;
            m.CreatorName = AccountManager.Instance.CurrentAccount.Username;

            if (result == null)
            {
                m.IsTimeout = true;
                m.IsFail = m.IsSuccess = false;
            }
            else if (result == true)
            {
                m.IsSuccess = true;
                m.IsFail = m.IsTimeout = false;
            }
            else
            {
                m.IsFail = true;
                m.IsTimeout = m.IsSuccess = false;
            }

            return m;
        }
        #endregion
    }
}
