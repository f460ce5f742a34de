/*
 * Keeps a newest-first list of broadcast command history entries and persists it as a JSON array
 * at a fixed path. The constructor loads the file once. InsertHistory prepends an entry under a
 * lock and rewrites the whole file. GetHistoryList hands out a copy taken under the same lock.
 * LoadFile and SaveFile themselves take no lock.
 */
using Newtonsoft.Json;
using lanlaLia.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanlaLia.Tool
{
    public class AdvBroadcastCommandHistoryCtrl
    {
        private string _saveFilePath;
        private List<AdvBroadcastCommandHistoryModel> _historyList ;
        private object _lockObj = new object();

        public AdvBroadcastCommandHistoryCtrl(string saveFilePath)
        {
            _historyList = new List<AdvBroadcastCommandHistoryModel>();

            _saveFilePath = saveFilePath;

            LoadFile();
        }

        public List<AdvBroadcastCommandHistoryModel> LoadFile(string filePath = "")
        {
            if (filePath == "")
            {
                filePath = _saveFilePath;
            }

            // The list is cleared before the existence check, so a missing file yields an empty
            // list. A read or parse failure is swallowed and returns whatever list is current at
            // that point.
            _historyList.Clear();

            if (System.IO.File.Exists(filePath) == false)
            {
                return _historyList;
            }

            try
            {
                var jsonData = System.IO.File.ReadAllText(filePath);
                _historyList = JsonConvert.DeserializeObject<List<AdvBroadcastCommandHistoryModel>>(jsonData) ?? new List<AdvBroadcastCommandHistoryModel>();

                // Sorting by SendTime descending puts the newest entry at index 0. InsertHistory
                // and the trimming in SaveFile both rely on that order.
                _historyList = _historyList.OrderByDescending(x => x.SendTime).ToList();


                foreach (var his in _historyList)
                {
                    //舊資料沒有創建人資料
                    if (his.CreatorName == null || his.CreatorName == "")
                    {
                        // The substituted name is whoever is logged in at load time. It reaches
                        // disk only on the next SaveFile.
                        his.CreatorName = AccountManager.Instance.CurrentAccount.Username;
                    }
                }

            }
            catch (Exception)
            {
                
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
                //建立檔案目錄
                var parentPath = System.IO.Path.GetDirectoryName(filePath);
                if (!System.IO.Directory.Exists(parentPath))
                {
                    System.IO.Directory.CreateDirectory(parentPath);
                }

                // Keeps at most 10000 entries by dropping from index 10000 onward, which are the
                // oldest in newest-first order. For example, 10002 entries lead to two removals.
                while (_historyList.Count > 10000)
                {
                    _historyList.RemoveAt(10000);
                }
                var json = JsonConvert.SerializeObject(_historyList);

                System.IO.File.WriteAllText(filePath, json);
            }
            catch (Exception)
            {
                
            }
        }

        public void InsertHistory(AdvBroadcastCommandHistoryModel model)
        {
            if (model == null)
                return;

            lock (_lockObj)
            {
                _historyList.Insert(0, model);
                // The file is rewritten on every insert while the lock is held, so concurrent
                // inserts never interleave their writes.
                SaveFile();
            }
        }


        public List<AdvBroadcastCommandHistoryModel> GetHistoryList()
        {
            List<AdvBroadcastCommandHistoryModel> list = null;

            lock (_lockObj)
            {
                // The copy lets callers enumerate while other threads keep inserting.
                list = new List<AdvBroadcastCommandHistoryModel>(_historyList);
            }


            return list;
        }
    }
}
