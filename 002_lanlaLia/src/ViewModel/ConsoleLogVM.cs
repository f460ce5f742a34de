/*
 * Keeps a rolling window of console log lines and publishes them as one newline-joined string in
 * LogText. UpdateLog appends under a lock and schedules a one-shot timer, and the timer callback
 * snapshots the list and rebuilds LogText on a thread-pool thread, so a burst of lines causes one
 * rebuild rather than one per line.
 */
using lanlaLia.Common;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace lanlaLia.ViewModel
{
    public class ConsoleLogVM : ViewModelBase
    {
        private readonly object _lockLogListObj = new object();
        private int _maxLine;
        private string _logText;
        private List<string> _logList;
        private Timer _timerUpdateText;
        private int _maxUpdateCount;
        public ConsoleLogVM()
        {
            _logList = new List<string>();
            _timerUpdateText = new Timer(On_UpdateText_Timeup, null, -1, -1);
            _maxUpdateCount = 0;

            MaxLine = 64;
            LogText = "";
        }

        public int MaxLine
        {
            get
            {
                return _maxLine;
            }
            set
            {
                _maxLine = value;
                RaisePropertyChanged("MaxLine");
            }
        }

        public string LogText
        {
            get { return _logText; }
            set
            {
                _logText = value;
                RaisePropertyChanged("LogText");
            }
        }

        public void UpdateLog(string log)
        {
            // Lines containing "MONITOR" are dropped and never reach the list.
            if (log.Contains("MONITOR"))
            {

            }
            else
            {
                lock (_lockLogListObj)
                {
                    _logList.Add(log);
                    _maxUpdateCount++;
                    // Trimming happens after the add, so the list holds at most MaxLine - 1 lines:
                    // with MaxLine 64, adding a 64th line removes the oldest and leaves 63.
                    if (_logList.Count() >= MaxLine)
                    {
                        _logList.RemoveAt(0);
                    }
                    else
                    {

                    }

                    // Each call pushes the flush 100 ms further out, but only while fewer than
                    // MaxLine lines have arrived since the last flush; under steady logging the
                    // timer fires at most 100 ms after the 63rd new line instead of being
                    // postponed indefinitely.
                    if (_maxUpdateCount < MaxLine)
                    {
                        _timerUpdateText.Change(100, -1);
                    }
                }
            }
        }

        public void ClearLog()
        {
            lock (_lockLogListObj)
            {
                _logList.Clear();
            }
            LogText = "";
        }

        private void On_UpdateText_Timeup(object state)
        {
            List<string> tmpList = new List<string>();
            lock (_lockLogListObj)
            {
                tmpList.AddRange(_logList);
                _maxUpdateCount = 0;
            }
            // An empty snapshot leaves LogText untouched, so a flush after ClearLog does not
            // overwrite the cleared text.
            if (tmpList.Count() > 0)
            {
                LogText = string.Join("\n", tmpList);
            }
        }
    }
}
