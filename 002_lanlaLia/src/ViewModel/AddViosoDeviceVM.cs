/*
 * Finds devices on the network for an add-device dialog and collects the ones the user checks.
 * SearchDevice switches to the progress pane, then does one of two things: it tries one typed
 * address on a background task, or it builds an address list from every local subnet or from a
 * start-to-end range and fills a shared queue. Eight worker tasks drain the queue. They skip saved
 * addresses, ping the rest, and try a protocol connect on those that reply; each success lands in
 * a UI-bound result collection. The bar blends a five-second timer share with the finished/total
 * ratio, and CheckSearchResult copies checked results into AddDeviceList.
 */
using lanlaLia.Common;
using lanlaLia.Interface;
using lanlaLia.Model;
using lanlaLia.Tool;
using lanlaLia.View;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using static lanlaLia.Interface.DeviceTypeEnum;

namespace lanlaLia.ViewModel
{
    public class AddViosoDeviceVM : ViewModelBase
    {
        private bool _isAutoSearch;
        private bool _isManualSearch;
        private bool _isRangeSearch;
        /// <summary>
        /// Cached last tri-state of the select-all box. The getter recomputes it from the results
        /// on every read, so this value only feeds the setter's equality check.
        /// </summary>
        private bool? _isCheckedAll;

        private List<ViosoDeviceVM> _existAllDeviceList;
        /// <summary>
        /// Keyed by IpAddress and rebuilt by the ExistAllDeviceList setter. Workers read it
        /// concurrently to skip addresses that are already saved.
        /// </summary>
        private Dictionary<string, ViosoDeviceVM> _existAllDeviceDict;
        private double _searchProgressValue;
        private string _searchProgressStatusText;
        private string _searchProgressTooltip;

        /// <summary>
        /// One-shot timer, created disarmed. Each callback re-arms it rather than the timer running
        /// on a period, so it stops by itself once the elapsed count reaches its cap.
        /// </summary>
        private Timer _progressTimer;

        private List<string> _rangeIpList;//以範圍IP算出來的ip list

        private Visibility _autoSearchContentVisibility;
        private Visibility _manualSearchContentVisibility;
        private Visibility _rangeSearchContentVisibility;
        #region SearchResult
        private Visibility _searchSettingVisibility;
        private Visibility _searchResultVisibility;
        private Visibility _searchLoadingVisibility;
        private Visibility _searchProgressVisibility;
        private Visibility _searchRefreshVisibility;

        private readonly object _lockSearchResultColleObj = new object();
        private ObservableCollection<ViosoDeviceVM> _searchResultColle;
        private List<ViosoDeviceVM> _addDeviceList;

        /// <summary>
        /// EnqueueSearchTask replaces this queue rather than refilling it. Workers read the field
        /// on every loop pass, so they pick up the new instance.
        /// </summary>
        private ConcurrentQueue<string> _searchIpQueue;//要執行搜sarch的ip queue
        /// <summary>
        /// Starts unsignalled. A worker that finds the queue empty resets it and blocks on it, and
        /// CreateNewSearchTasks and EnqueueSearchTask set it to wake all waiting workers.
        /// </summary>
        private ManualResetEventSlim _evSearchStatus = new ManualResetEventSlim(false);

        /// <summary>
        /// A new source is created at the start of every search. StopSearchDevice cancels whichever
        /// instance is current.
        /// </summary>
        private CancellationTokenSource _searchTaskCancelTS;
        /// <summary>
        /// Holds the worker tasks of the latest scan, one slot per worker. StopSearchDevice waits
        /// on all slots together.
        /// </summary>
        private Task[] _searchTasks = new Task[SEARCH_TASK_COUNT];
        private const int SEARCH_TASK_COUNT = 8;
        private int _totalSearchIpCount = 0;
        /// <summary>
        /// Workers raise this with Interlocked.Increment instead of the property setter. Marking it
        /// volatile makes progress reads see the latest count.
        /// </summary>
        private volatile int _finishedSearchIpCount = 0;
        /// <summary>
        /// Guards the visible result list against duplicates: an address enters SearchResultColle
        /// only after TryAdd here succeeds.
        /// </summary>
        private ConcurrentDictionary<string, ViosoDeviceVM> _searchResultDict;
        /// <summary>
        /// This value plays two roles. It is the number of one-second timer ticks, and it is the
        /// share of the 100-point bar given to elapsed time; the remaining 95 points track finished
        /// addresses.
        /// </summary>
        private const int SEARCH_TIMER_PROGRESS_SPAN = 5;
        /// <summary>
        /// Counts timer ticks from 0 up to SEARCH_TIMER_PROGRESS_SPAN. StopProgress forces it
        /// straight to the cap.
        /// </summary>
        private double _searchTimeProgressElapsed = 0d; 
        #endregion
        #region command
        private CommandBase _cmdClose;
        private CommandBase _cmdAdd;
        private CommandBase _cmdSearch;
        private CommandBase _cmdReSearch;
        #endregion

        /// <summary>
        /// Starts in auto-search mode with the result and progress panes hidden and the timer
        /// disarmed. The collection view wraps the same collection that workers add to from
        /// background threads. That is why the collection is registered with its lock object: WPF
        /// then reads it under the same lock the workers use.
        /// </summary>
        public AddViosoDeviceVM()
        {
            _addDeviceList = new List<ViosoDeviceVM>();
            _searchResultColle = new ObservableCollection<ViosoDeviceVM>();
            _searchResultDict = new ConcurrentDictionary<string, ViosoDeviceVM>();
            _progressTimer = new Timer(On_ProgressTimer_Up, null, Timeout.Infinite, Timeout.Infinite);
            _searchIpQueue = new ConcurrentQueue<string>();
            SearchResultVisibility = Visibility.Hidden;
            SearchProgressVisibility = Visibility.Hidden;
            IsAutoSearch = true;
            IsManualSearch = false;
            IsRangeSearch = false;
            SearchResultCollectionView = CollectionViewSource.GetDefaultView(_searchResultColle);
            //啟用搜尋列表syncobj多重綁定同步
            BindingOperations.EnableCollectionSynchronization(_searchResultColle, _lockSearchResultColleObj);
        }

        #region properties
        /// <summary>
        /// 儲存的所有project device vm
        /// 用來排除搜尋時已經存在的ip
        /// </summary>
        public List<ViosoDeviceVM> ExistAllDeviceList
        {
            get
            {
                return _existAllDeviceList;
            }
            // Rebuilds the address lookup on every assignment. A null list yields an empty lookup,
            // and a repeated IpAddress keeps the first device. Dictionary keys cannot be null, so
            // every listed device needs an IpAddress.
            set
            {
                _existAllDeviceList = value;
                _existAllDeviceDict = new Dictionary<string, ViosoDeviceVM>();
                if(_existAllDeviceList != null)
                {
                    foreach (var x in _existAllDeviceList)
                    {
                        if (!_existAllDeviceDict.ContainsKey(x.IpAddress))
                            _existAllDeviceDict.Add(x.IpAddress, x);
                    }
                }
                RaisePropertyChanged(nameof(ExistAllDeviceList));
            }
        }
        /// <summary>
        /// 自動搜尋內容
        /// </summary>
        public bool IsAutoSearch
        {
            get
            {
                return _isAutoSearch;
            }
            // Each mode flag also drives its own pane: true shows it, false hides it. Hidden keeps
            // the pane's layout space. The three flags are independent setters, and none of them
            // clears the other two.
            set
            {
                _isAutoSearch = value;
                RaisePropertyChanged(nameof(IsAutoSearch));
                AutoSearchContentVisibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
        /// <summary>
        /// 手動搜尋內容
        /// </summary>
        public bool IsManualSearch
        {
            get
            {
                return _isManualSearch;
            }
            set
            {
                _isManualSearch = value;
                RaisePropertyChanged(nameof(IsManualSearch));
                ManualSearchContentVisibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
        /// <summary>
        /// 範圍搜尋內容
        /// </summary>
        public bool IsRangeSearch
        {
            get
            {
                return _isRangeSearch;
            }
            set
            {
                _isRangeSearch = value;
                RaisePropertyChanged(nameof(IsRangeSearch));
                RangeSearchContentVisibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public Visibility AutoSearchContentVisibility
        {
            get
            {
                return _autoSearchContentVisibility;
            }
            set
            {
                // This setter raises only on an actual change. The search-pane visibility setters
                // further down raise on every assignment.
                if (_autoSearchContentVisibility != value)
                {
                    _autoSearchContentVisibility = value;
                    RaisePropertyChanged(nameof(AutoSearchContentVisibility));
                }
            }
        }
        public Visibility ManualSearchContentVisibility
        {
            get
            {
                return _manualSearchContentVisibility;
            }
            set
            {
                if (_manualSearchContentVisibility != value)
                {
                    _manualSearchContentVisibility = value;
                    RaisePropertyChanged(nameof(ManualSearchContentVisibility));
                }
            }
        }
        public Visibility RangeSearchContentVisibility
        {
            get
            {
                return _rangeSearchContentVisibility;
            }
            set
            {
                if (_rangeSearchContentVisibility != value)
                {
                    _rangeSearchContentVisibility = value;
                    RaisePropertyChanged(nameof(RangeSearchContentVisibility));
                }
            }
        }
        /// <summary>
        /// 搜尋設定視窗可見性
        /// </summary>
        public Visibility SearchSettingVisibility
        {
            get
            {
                return _searchSettingVisibility;
            }
            set
            {
                _searchSettingVisibility = value;
                RaisePropertyChanged(nameof(SearchSettingVisibility));
            }
        }
        /// <summary>
        /// 搜尋結果視窗可見性
        /// </summary>
        public Visibility SearchResultVisibility
        {
            get
            {
                return _searchResultVisibility;
            }
            set
            {
                _searchResultVisibility = value;
                RaisePropertyChanged(nameof(SearchResultVisibility));
            }
        }

        /// <summary>
        /// 搜尋中正在載入動畫可見性
        /// </summary>
        public Visibility SearchLoadingVisibility
        {
            get
            {
                return _searchLoadingVisibility;
            }
            set
            {
                _searchLoadingVisibility = value;
                RaisePropertyChanged(nameof(SearchLoadingVisibility));
            }
        }
        /// <summary>
        /// 搜尋進度可見性
        /// </summary>
        public Visibility SearchProgressVisibility
        {
            get
            {
                return _searchProgressVisibility;
            }
            set
            {
                _searchProgressVisibility = value;
                RaisePropertyChanged(nameof(SearchProgressVisibility));
            }
        }
        /// <summary>
        /// 重新搜尋可見性
        /// </summary>
        public Visibility SearchRefreshVisibility
        {
            get
            {
                return _searchRefreshVisibility;
            }
            set
            {
                _searchRefreshVisibility = value;
                RaisePropertyChanged(nameof(SearchRefreshVisibility));
            }
        }
        /// <summary>
        /// 全選搜尋結果
        /// </summary>
        public bool? IsCheckedAll
        {
            get
            {//搜尋結果勾選全部處理
                // The value is recomputed from the current results on every read. No checked items
                // gives false, all checked gives true, and a mix gives null. For example, three
                // results with two checked returns null; an empty result list counts zero checked
                // and returns false.
                int count = 0;
                foreach (ViosoDeviceVM vm in _searchResultColle)
                {
                    if (vm.IsChecked)
                    {
                        count++;
                    }
                }
                if (count == 0)
                {
                    _isCheckedAll = false;
                }
                else if (count == _searchResultColle.Count)
                {
                    _isCheckedAll = true;
                }
                else
                {
                    _isCheckedAll = null;
                }
                return _isCheckedAll;
            }
            set
            {
                // When the new value equals the cached one, the setter only re-raises, so the
                // bound check box re-reads the computed state. Otherwise null unchecks every item,
                // and true or false is applied to every item. Toggling one item's IsChecked does
                // not refresh this property; UpdateCheckAllState does.
                if (_isCheckedAll == value)
                {
                    RaisePropertyChanged(nameof(IsCheckedAll));
                    return;
                }
                _isCheckedAll = value;
                if (!_isCheckedAll.HasValue)
                {
                    foreach (var vm in _searchResultColle)
                        vm.IsChecked = false;
                }
                else if (value.HasValue)
                {
                    foreach (var vm in _searchResultColle)
                        vm.IsChecked = value.Value;
                }
                RaisePropertyChanged(nameof(IsCheckedAll));
            }
        }
        public double SearchProgressValue
        {
            get
            {
                return _searchProgressValue;
            }
            set
            {
                _searchProgressValue = value;
                RaisePropertyChanged(nameof(SearchProgressValue));
            }
        }
        public string SearchProgressStatusText
        {
            get
            {
                return _searchProgressStatusText;
            }
            set
            {
                _searchProgressStatusText = value;
                RaisePropertyChanged(nameof(SearchProgressStatusText));
            }
        }
        public int TotalSearchIpCount
        {
            get
            {
                return _totalSearchIpCount;
            }
            set
            {
                _totalSearchIpCount = value;
                RaisePropertyChanged(nameof(TotalSearchIpCount));
                //更新SearchProgressToolTip
                RaisePropertyChanged(nameof(SearchProgressToolTip));
            }
        }
        public int FinishedSearchIpCount
        {
            get
            {
                return _finishedSearchIpCount;
            }
            set
            {
                // Workers bypass this setter and increment the field directly.
                // UpdateSearchProgress raises the count and tooltip notifications for them.
                _finishedSearchIpCount = value;
                RaisePropertyChanged(nameof(FinishedSearchIpCount));
                //更新SearchProgressToolTip
                RaisePropertyChanged(nameof(SearchProgressToolTip));
            }
        }
        public string SearchProgressToolTip
        {
            get
            {
                // The tooltip is rebuilt from the two counts on every read, e.g. "37/254". Any
                // value given to the setter is overwritten on the next read.
                _searchProgressTooltip = string.Format("{0}/{1}", FinishedSearchIpCount, TotalSearchIpCount);
                return _searchProgressTooltip;
            }
            set
            {
                _searchProgressTooltip = value;
                RaisePropertyChanged(nameof(SearchProgressToolTip));
            }
        }
        /// <summary>
        /// 搜尋結果列表CollectionViewSource
        /// </summary>
        public ICollectionView SearchResultCollectionView { get; private set; }
        /// <summary>
        /// 搜尋結果
        /// </summary>
        public ObservableCollection<ViosoDeviceVM> SearchResultColle
        {
            get
            {
                return _searchResultColle;
            }
        }
        /// <summary>
        /// 從搜尋結果勾選出來要加入的device
        /// </summary>
        public List<ViosoDeviceVM> AddDeviceList
        {
            get
            {
                return _addDeviceList;
            }
        }
        #endregion

        #region command
        public CommandBase CmdSearch
        {
            get
            {
                // Each command is created lazily on first read and forwards its fixed key string
                // to ExecuteCommand.
                return _cmdSearch ?? (_cmdSearch =
                    new lanlaLia.Common.CommandBase(x => this.ExecuteCommand("CmdSearch"), null));
            }
        }
        public CommandBase CmdReSearch
        {
            get
            {
                return _cmdReSearch ?? (_cmdReSearch =
                    new lanlaLia.Common.CommandBase(x => this.ExecuteCommand("CmdReSearch"), null));
            }
        }
        public CommandBase CmdClose
        {
            get
            {
                return _cmdClose ?? (_cmdClose =
                    new lanlaLia.Common.CommandBase(x => this.ExecuteCommand("CmdClose"), null));
            }
        }
       
        public CommandBase CmdAdd
        {
            get
            {
                return _cmdAdd ?? (_cmdAdd =
                    new lanlaLia.Common.CommandBase(x => this.ExecuteCommand("CmdAdd"), null));
            }
        }
        //commandbase無法匯入viewmodel，在此用Func delegate action把BroadcastVM.指令事件   
        public Func<string, AddViosoDeviceVM, bool> CommandAction { get; set; }
        //當ICommand Executing時導向此處
        private void ExecuteCommand(string cmdKey)
        {
            // With no CommandAction assigned, invoking a command does nothing. The handler's bool
            // result is discarded.
            if (CommandAction != null)
                CommandAction(cmdKey, this);
        }
        #endregion

        #region method
        public bool CheckNetworkConnection()
        {
            // This only reports whether the OS considers some network connection available. It
            // does not check whether any device can be reached.
            return NetworkInterface.GetIsNetworkAvailable();
        }
        /// <summary>
        /// 取得本機端真實ip位置
        /// </summary>
        /// <returns></returns>
        public string[] GetLocalIpAddress()
        {
            //取得網路主機資訊
            IPHostEntry ipHostEntry = Dns.GetHostEntry(Dns.GetHostName());
            //假設對方用的是IPv4尋找網路所有位址中IPv4的網路位址
            IPAddress ipAddress = null;
            foreach (IPAddress address in ipHostEntry.AddressList)
            {
                try
                {
                    Console.WriteLine("Parsing your input string: \"" + address + "\" produces this address (shown in its standard notation): " +
                        address.ToString());
                    string pattern = @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$";
                    Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    Match match = regex.Match(address.ToString());
                    if (match.Success)
                    {
                        ipAddress = address;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one address is logged, and the loop moves on to the next
                    // address.
                    LogWriteLine("Init", nameof(GetLocalIpAddress), ex.Message);
                }
            }

            // default for string[] is null, so the method returns null when no IPv4 address was
            // found.
            string[] ipSplit = default;
            if (ipAddress != null)
            {
                ipSplit = ipAddress.ToString().Split('.');
            }
            return ipSplit;
        }

        public bool ContainsSavedIpAdress(string ip)
        {
            return _existAllDeviceDict.TryGetValue(ip, out _);
        }
        /// <summary>
        /// 嘗試send ping
        /// </summary>
        /// <param name="ip"></param>
        public PingReply PingDevice(string ip)
        {
            // Sends one ICMP echo with a one-second timeout and the don't-fragment flag set,
            // blocking the calling thread until a reply or the timeout. The payload is the 20-byte
            // SHA-1 hash of the fixed ASCII string, not the string itself.
            Ping pingSender = new Ping();
            PingOptions options = new PingOptions();
            // Use the default Ttl value which is 128, 
            // but change the fragmentation behavior.
            options.DontFragment = true;
            string data = "aaaaavendoraanbdaaaaaauseraaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            System.Security.Cryptography.SHA1Managed sha1 = new System.Security.Cryptography.SHA1Managed();
            byte[] result = sha1.ComputeHash(buffer);
            int timeout = 1000;
            PingReply reply = pingSender.Send(IPAddress.Parse(ip), timeout, result, options);
            return reply;
        }
        /// <summary>
        /// 自動搜尋同網域網路上的所有proj ip
        /// </summary>
        public void SearchDevice()
        {
            // The view switch and timer start run on the calling thread. The slow work runs on a
            // background task: workers start first, then addresses are gathered. Workers started
            // before the queue is filled just block on the event until EnqueueSearchTask signals
            // them.
            ShowSearchResultView();

            //啟動背景執行的task，逐個嘗試連接
            Task.Factory.StartNew(() =>
            {
                CreateNewSearchTasks();
                //所有的本機端可用ip位置
                var addList = IPAddressExtensions.GetAllAddressList();
                LogWriteLine("Scan", "AutoSearch", string.Format("Get active address. Count:{0}", addList.Count));
                //要尋找的IP Range
                List<string> allIpList = new List<string>();
                //可能有多個網段，所以要全找一次
                foreach (var ip in addList)
                {
                    allIpList.AddRange(IPAddressExtensions.GetAllIPsBySubnetMask(ip));
                }
                LogWriteLine("Scan", "AutoSearch", "Distinct...");
                // Distinct drops repeats across the per-address lists, so no address is queued
                // twice.
                allIpList = allIpList.Distinct().ToList();

                EnqueueSearchTask(allIpList);
            });
        }
        /// <summary>
        /// 以殘缺IP手動加入搜尋
        /// </summary>
        public void SearchDevice(string manualIP)
        {
            // A saved address is refused before any view change. Otherwise this path bypasses the
            // queue and workers entirely. It resets the cancellation source and result lookup
            // itself, sets the total to 1, and tries the protocol once on a background task. The
            // device is pre-checked so it is already selected for adding. Every outcome ends in
            // StopProgress.
            if (ContainsSavedIpAdress(manualIP))
            {
                string msg = (string)Application.Current.FindResource("str_WarningProjectorExist");
                msg += "\n" + manualIP;
                MessageDialog.Show(msg,"",false);
                //不允許相同的IP存在
                return;
            }
            _searchTaskCancelTS = new CancellationTokenSource();
            _searchResultDict = new ConcurrentDictionary<string, ViosoDeviceVM>();
            TotalSearchIpCount = 1;

            ShowSearchResultView();

            //通過IP查找可用設備名稱
            var vm = new ViosoDeviceVM(new DeviceModel() { IpAddress = manualIP });
            vm.IsChecked = true;
            try
            {
                //分出一個task去ping，否則會造成UI卡頓無法關閉loading視窗
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        if (TryViosoProtocol(vm))
                        {
                            AddDeviceToSearchResultCollection(vm);
                        }
                        else
                        {
                            string msg = (string)Application.Current.FindResource("str_ErrorConnectFail");
                            MessageDialog.Show(msg, "", false);
                        }
                    }
                    catch (Exception)
                    {
                        string msg = (string)Application.Current.FindResource("str_ErrorConnectFail");
                        MessageDialog.Show(msg, "", false);
                    }
                    StopProgress();
                });
            }
            catch (Exception)
            {
                // This catch only sees failures to start the task. Errors inside the task are
                // handled by the inner catch.
                string msg = (string)Application.Current.FindResource("str_ErrorConnectFail");
                MessageDialog.Show(msg, "", false);
                StopProgress();
            }
        }
        /// <summary>
        /// 由起始與結束IP進行搜尋
        /// </summary>
        /// <param name="startIP">起始IP</param>
        /// <param name="endIP">結束IP</param>
        public void SearchDevice(string startIP, string endIP)
        {
            // An invalid start/end pair shows a message and returns before the view switch, so the
            // settings pane stays in place.
            if (!IPAddressExtensions.ValidateStartAndEnd(startIP, endIP))
            {
                string msg = (string)Application.Current.FindResource("str_WrongIP");
                MessageDialog.Show(msg,"",false);
                return;
            }
            ShowSearchResultView();

            Task.Factory.StartNew(() =>
            {
                CreateNewSearchTasks();

                LogWriteLine("Scan", "RangeSearch", "From:" + startIP + ", To:" + endIP);
                // The range list is kept in _rangeIpList. Unlike auto search, it is queued without
                // a Distinct pass.
                _rangeIpList = IPAddressExtensions.GetAllIPsInRange(startIP, endIP);
                LogWriteLine("Scan", "RangeSearch", string.Format("All IP Count:{0}", _rangeIpList.Count));
                //把要搜尋的IP值放入queeu給其他task處理
                EnqueueSearchTask(_rangeIpList);
            });
        }
        /// <summary>
        /// 停止搜尋proj
        /// </summary>
        public void StopSearchDevice()
        {
            string methodname = nameof(StopSearchDevice);
            try
            {
                // With no search ever started, the source is null and nothing happens. Otherwise
                // this cancels the source and then blocks the caller for up to 30 seconds while
                // the workers finish. A ping or connect already in progress still runs to
                // completion first. Any exception, including one raised by WaitAll, is only
                // logged.
                if (_searchTaskCancelTS != null)
                {
                    _searchTaskCancelTS.Cancel();
                    LogWriteLine("", methodname, "Cancel request");

                    var waitResult = Task.WaitAll(_searchTasks, 30000);//最多等30秒
                    if (waitResult)
                        LogWriteLine("", methodname, "Stop completed");
                    else
                        LogWriteLine("", methodname, "Wait task timeout");
                }
            }
            catch (Exception e)
            {
                LogWriteLine("", methodname, "Error:" + e.Message);
            }
        }
        /// <summary>
        /// 更新全選狀態
        /// </summary>
        public void UpdateCheckAllState()
        {
            // Forces bindings to re-read IsCheckedAll, whose getter recomputes the state from the
            // items.
            RaisePropertyChanged(nameof(IsCheckedAll));
        }
        public void StartProgress()
        {
            // Resets the bar, the total and the elapsed ticks, then schedules the first timer tick
            // 1 ms later; each tick re-arms the next. The finished count is not reset here; Clear
            // does that.
            SearchProgressValue = 0;
            TotalSearchIpCount = 0;
            _searchTimeProgressElapsed = 0;
            SearchProgressStatusText = (string)Application.Current.FindResource("str_Searching");

            _progressTimer.Change(1, Timeout.Infinite);
        }

        public void StopProgress()
        {
            // Jumps the bar to 100, sets elapsed to the cap and disarms the timer. It then shows
            // the finished state directly, without waiting for the count condition in
            // UpdateSearchProgress.
            SearchProgressValue = 100;
            _searchTimeProgressElapsed = SEARCH_TIMER_PROGRESS_SPAN;
            _progressTimer.Change(Timeout.Infinite, Timeout.Infinite);
            ShowSearchFinished();
        }
        /// <summary>
        /// 確認搜尋結果並鍵值至AddDeviceList
        /// </summary>
        public void CheckSearchResult()
        {
            try
            {
                // Rebuilds AddDeviceList from the checked results in display order, discarding
                // earlier contents. A failure is logged and leaves the list as far as the loop
                // got.
                AddDeviceList.Clear();
                foreach (ViosoDeviceVM vm in SearchResultColle)
                {
                    if (vm.IsChecked)
                    {
                        AddDeviceList.Add(vm);
                    }
                }
            }
            catch (Exception e)
            {
                LogWriteLine("", nameof(CheckSearchResult), "Error:" + e.Message);
            }
        }
        /// <summary>
        /// 重置搜尋設定
        /// </summary>
        public void Clear()
        {
            // Empties the results, the lookup and the picks, and zeroes both counts through their
            // fields, so no count notification is raised. By the time IsCheckedAll is set to
            // false, the result list is already empty.
            _searchResultColle.Clear();
            _searchResultDict.Clear();
            AddDeviceList.Clear();
            _totalSearchIpCount = _finishedSearchIpCount = 0;
            IsCheckedAll = false;
        }
        #endregion
        /// <summary>
        /// 更新搜尋進度timer每1秒觸發一次
        /// </summary>
        /// <param name="state"></param>
        private void On_ProgressTimer_Up(object state)
        {
            // Runs on a thread-pool thread. With a span of 5, elapsed goes 1, 2, 3, 4, 5 on ticks
            // at about 0, 1, 2, 3 and 4 seconds. The tick at about 5 seconds finds the cap and
            // does not re-arm. Every tick ends in UpdateSearchProgress, so the finish check also
            // runs once the timer share is full.
            if (_searchTimeProgressElapsed < SEARCH_TIMER_PROGRESS_SPAN) //想法:假設搜尋設定時間為5秒，最多的進度條也從0加到5
            {
                _searchTimeProgressElapsed++;
                _progressTimer.Change(1 * 1000, Timeout.Infinite);
            }
            else
            {
                _searchTimeProgressElapsed = SEARCH_TIMER_PROGRESS_SPAN;
            }
            UpdateSearchProgress();
        }
        /// <summary>
        /// 顯示正在搜尋畫面
        /// </summary>
        private void ShowSearchResultView()
        {
            //開啟進度條畫面
            SearchSettingVisibility = Visibility.Hidden;
            SearchProgressVisibility =
            SearchResultVisibility = Visibility.Visible;
            SearchRefreshVisibility = Visibility.Collapsed;

            // StartProgress runs last, on the caller's thread. Every SearchDevice overload reaches
            // this before starting any background work.
            StartProgress();
        }

        private void ShowSearchFinished()
        {
            // Chooses the status text by whether any device was found, shows the refresh control
            // and hides the progress bar. It is reached both from StopProgress and from
            // UpdateSearchProgress when its finish condition holds.
            if (_searchResultColle.Count > 0)
            {
                SearchProgressStatusText = (string)Application.Current.FindResource("str_Searchresult");
            }
            else
            {
                SearchProgressStatusText = (string)Application.Current.FindResource("str_NoSearchResult");
            }

            SearchRefreshVisibility = Visibility.Visible;
            SearchProgressVisibility = Visibility.Hidden;
        }

        private bool TryViosoProtocol(ViosoDeviceVM vm)
        {
            // The device type is set before the attempt, so it stays set even if the connect
            // fails. The code blocks on the connect task's Result at the default port; a faulted
            // task rethrows to the caller as an AggregateException. On success, the device is
            // named after its address and receives the MAC address looked up for it.
            vm.DeviceType = DeviceType.ViosoAnyStation;
            bool isSuccess = false;
            ViosoRemoteCtrl viosoCtrl = new ViosoRemoteCtrl();
            isSuccess = viosoCtrl.Connect(vm.IpAddress, ViosoRemoteCtrl.DEFAULT_PORT).Result;
            if (isSuccess)
            {
                vm.Name = vm.IpAddress;

                string macAdd = IPAddressExtensions.GetMacAddress(vm.IpAddress);
                LogWriteLine(vm.IpAddress, nameof(TryViosoProtocol), "Get MacAddress by ARP:" + macAdd);
                vm.InsertMacAddressList(macAdd);
            }

            return isSuccess;
        }
        /// <summary>
        /// 過程:先將ip和port建立ip end point與hashcode->給到task->task傳進去processsearch->判斷是否為已經存在的ip
        /// </summary>
        private void CreateNewSearchTasks()
        {
            // Replaces the cancellation source and result lookup, then starts SEARCH_TASK_COUNT
            // workers that all run ProcessSearchIPQueue on the shared queue. The visible result
            // list is not cleared here. Setting the event last wakes any worker already waiting; a
            // worker that finds the queue empty resets the event and blocks again.
            _searchTaskCancelTS = new CancellationTokenSource();
            _searchResultDict = new ConcurrentDictionary<string, ViosoDeviceVM>();
            for (int i = 0; i < SEARCH_TASK_COUNT; i++)
            {
                // The token given to StartNew only prevents a task that has not started yet from
                // running. A running worker checks IsCancellationRequested itself.
                _searchTasks[i] = Task.Factory.StartNew(() => ProcessSearchIPQueue(),_searchTaskCancelTS.Token);
            }
            _evSearchStatus.Set();
        }
        /// <summary>
        /// 加入搜尋清單，由task集合依照搜尋清單依序搜尋
        /// </summary>
        /// <param name="searchIpList"></param>
        private void EnqueueSearchTask(List<string> searchIpList)
        {
            //把要搜尋的IP值放入queeu給其他task處理
            _searchIpQueue = new ConcurrentQueue<string>(searchIpList);
            // The fresh queue drops any addresses left over from an earlier scan. The total is set
            // before the event is signalled, so workers' progress math uses the new count. An
            // empty list sets the total to 0, and UpdateSearchProgress then shows only the timer
            // share and skips its finish check.
            TotalSearchIpCount = _searchIpQueue.Count;
            LogWriteLine("Scan", nameof(EnqueueSearchTask), "All IP Count:" + TotalSearchIpCount);
            _evSearchStatus.Set();
        }

        private void ProcessSearchIPQueue()
        {
            #region 1 - make a TCP socket and start searching for connect client
            // Each worker loops until cancellation. With the queue empty, it blocks on the shared
            // event; cancellation during that wait throws, and the catch ends the worker.
            // Otherwise it takes one address and handles it. Every dequeued address not abandoned
            // by cancellation adds one to the finished count and refreshes progress.
            while (!_searchTaskCancelTS.IsCancellationRequested)
            {
                //如果queue中沒有值就等待使用到ManualResetEvent的地方是以滙集所需要搜尋的IP放入無指定IP上限值的佇列，然後讓idle thread去處理queue內安排的工作
                if (_searchIpQueue.Count() == 0)
                {
                    _evSearchStatus.Reset();
                    try
                    {
                        _evSearchStatus.Wait(_searchTaskCancelTS.Token);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                else
                {
                    string ip;
                    // Another worker may take the last item after the Count check. A failed
                    // dequeue does not raise the finished count.
                    if (_searchIpQueue.TryDequeue(out ip))
                    {
                        string resultStr = "Start process -> ";
                        // 判斷是否存在於已知的package ip
                        if (ContainsSavedIpAdress(ip))
                        {
                            // A saved address counts as finished without a ping, so the finished
                            // count can still reach the total.
                            Interlocked.Increment(ref _finishedSearchIpCount);
                            UpdateSearchProgress();
                            resultStr += "Skipped";
                            LogWriteLine(ip, nameof(ProcessSearchIPQueue), resultStr);
                            continue;
                        }

                        var vm = new ViosoDeviceVM(new DeviceModel() { IpAddress = ip });
                        resultStr += "Ping device -> ";
                        // Only an ICMP Success reply goes on to the protocol attempt. Timeouts and
                        // other statuses fall through and are counted as finished.
                        if (PingDevice(vm.IpAddress).Status == IPStatus.Success)
                        {
                            //如果搜尋執行緒正在等待取消要求，接下來就取消搜尋
                            if (_searchTaskCancelTS.IsCancellationRequested) return;
                            //直接嘗試投影機的protocol可不可以連線，如果可以就代表是指定的投影機
                            resultStr += "TryViosoProtocol -> ";
                            bool isViosoPj = TryViosoProtocol(vm);
                            if (isViosoPj)
                            {
                                resultStr += "AddDeviceToSearchResultCollection -> ";
                                AddDeviceToSearchResultCollection(vm);
                            }

                            //如果搜尋執行緒正在等待取消要求，接下來就取消搜尋
                            if (_searchTaskCancelTS.IsCancellationRequested) return;
                        }
                        resultStr += "Finish process.";
                        LogWriteLine(ip, nameof(ProcessSearchIPQueue), resultStr);

                        //搜尋完成一個ip
                        Interlocked.Increment(ref _finishedSearchIpCount);
                        //更新搜尋進度
                        UpdateSearchProgress();
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// 加入搜尋清單顯示
        /// </summary>
        /// <param name="vm"></param>
        private void AddDeviceToSearchResultCollection(ViosoDeviceVM vm)
        {
            // ContainsKey is only a quick exit. TryAdd is what guarantees a single entry when two
            // threads report the same address. The list add happens under the lock registered in
            // the constructor, which lets a worker thread add to a UI-bound collection.
            if (!_searchResultDict.ContainsKey(vm.IpAddress))
            {
                if (_searchResultDict.TryAdd(vm.IpAddress, vm))
                {
                    lock (_lockSearchResultColleObj)
                    {
                        vm.Name = vm.IpAddress;
                        SearchResultColle.Add(vm);
                    }
                }
            }
        }
        private void UpdateSearchProgress()
        {
            #region calc
            // The bar value is out of 100. Elapsed ticks give up to 5 points, because dividing and
            // then multiplying by SEARCH_TIMER_PROGRESS_SPAN returns elapsed unchanged. The
            // finished/total ratio scales to the other 95 points. Example: elapsed 5 with 127 of
            // 254 done gives 5 + 0.5 × 95 = 52.5.
            double progTimeValue = _searchTimeProgressElapsed / SEARCH_TIMER_PROGRESS_SPAN * SEARCH_TIMER_PROGRESS_SPAN;//搜尋時間的進度條，最多為搜尋設定時間
            double progressVal = 0;
            //更新搜尋進度文字
            RaisePropertyChanged(nameof(FinishedSearchIpCount));
            //顯示已完成搜尋IP數/總數
            RaisePropertyChanged(nameof(SearchProgressToolTip));
            

            if (TotalSearchIpCount == 0)
            {//沒有任何搜尋對象。通常指IP搜尋時，使用者輸入為之前已經存在的設備，會沒有搜尋對象
                progressVal = progTimeValue;
            }
            else
            {//有搜尋對象
                progressVal = progTimeValue + (double)_finishedSearchIpCount / (double)TotalSearchIpCount * (100 - SEARCH_TIMER_PROGRESS_SPAN);//搜尋ip比率百分比進度條值，最多為100-SEARCH_TIMER_PROGRESS_SPAN
            }
            //進度條只增不減
            if (progressVal > SearchProgressValue)
            {
                SearchProgressValue = progressVal;
            }
            #endregion

            //搜尋項目完成但進度條還沒展示，等進度條完成才視為完全搜尋結束
            if (_finishedSearchIpCount == TotalSearchIpCount && TotalSearchIpCount != 0 && _searchTimeProgressElapsed == SEARCH_TIMER_PROGRESS_SPAN)
            {
                ShowSearchFinished();
            }
        }

        private void LogWriteLine(string ip, string method, string msg, bool isBackground = true)
        {
            // Produces "ip <MONITOR> <method> msg", or the same text without the MONITOR tag when
            // isBackground is false, and hands it to SingletonCmd's broadcast. Every call in this
            // class uses the default true.
            if (isBackground)
            {
                msg = ip + " <MONITOR> <" + method + "> " + msg;
            }
            else
            {
                msg = ip + " <" + method + "> " + msg;
            }
            SingletonCmd.Instance.BroadcastMsg(msg);
        }
    }
}
