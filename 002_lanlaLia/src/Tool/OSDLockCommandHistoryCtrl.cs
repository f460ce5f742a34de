/*
 * Keeps a newest-first history of OSD lock commands in memory and persists it as a JSON array. The
 * constructor loads the file; LoadFile sorts entries by send time, newest first, and writes them
 * straight back. InsertHistory adds at the front and saves, and GetHistoryList hands out a copy.
 * InsertHistory and GetHistoryList share a lock, but LoadFile and SaveFile do not take it
 * themselves.
 */
using Newtonsoft.Json;
using lanlaLia.Model;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace lanlaLia.Tool
{
    public class OSDLockCommandHistoryCtrl
    {
        string _saveFilePath;
        List<OSDLockCommandHistoryModel> _historyList;
        object _lockObj = new object();

        public OSDLockCommandHistoryCtrl(string saveFilePath)
        {
            _historyList = new List<OSDLockCommandHistoryModel>();
            _saveFilePath = saveFilePath;
            // A read or parse error here propagates out of the constructor, because LoadFile
            // rethrows.
            LoadFile();
        }

        public List<OSDLockCommandHistoryModel> LoadFile(string filePath = "")
        {
            if (filePath == "")
            {
                filePath = _saveFilePath;
            }

            // The list is emptied before the existence check, so a missing file leaves an empty
            // history.
            _historyList.Clear();

            if (File.Exists(filePath) == false)
            {
                // Returns the internal list itself, not a copy.
                return _historyList;
            }

            try
            {
                string fileStr = File.ReadAllText(filePath);
                _historyList = JsonConvert.DeserializeObject<List<OSDLockCommandHistoryModel>>(fileStr) ?? new List<OSDLockCommandHistoryModel>();
                // Sorting and then saving rewrites the file in newest-first order, which
                // InsertHistory and the 10000-entry cap both rely on.
                _historyList = _historyList.OrderByDescending(x => x.SendTime).ToList();

                // File compatibility processing
                SaveFile();
            }
            catch (System.Exception)
            {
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

            // Any error while writing is swallowed, so callers are not told that saving failed.
            try
            {
                if (Directory.Exists(Path.GetDirectoryName(filePath)) == false)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }

                // Keeps the first 10000 entries; because the list is newest first, the oldest are
                // dropped. For example, 10002 entries lose the two at indexes 10000 and 10001.
                while (_historyList.Count > 10000)
                {
                    _historyList.RemoveAt(10000);
                }

                string fileStr = JsonConvert.SerializeObject(_historyList);

                File.WriteAllText(filePath, fileStr);
            }
            catch
            {
            }
        }

        public void InsertHistory(OSDLockCommandHistoryModel model)
        {
            if (model == null) return;

            lock (_lockObj)
            {
                // Inserting at index 0 keeps newest-first order without re-sorting; the whole file
                // is rewritten on every insert.
                _historyList.Insert(0, model);

                SaveFile();
            }
        }

        public List<OSDLockCommandHistoryModel> GetHistoryList()
        {
            List<OSDLockCommandHistoryModel> result = null;
            lock (_lockObj)
            {
                // Copies under the lock so callers can enumerate without seeing later inserts; the
                // entries themselves are shared, not copied.
                result = new List<OSDLockCommandHistoryModel>(_historyList);
            }
            return result;
        }
    }
}
