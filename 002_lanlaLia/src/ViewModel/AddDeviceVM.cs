/*
 * Finds projectors and related devices on the local network and collects the ones the user ticks
 * for adding. Auto search starts PJLink and JSON-RPC broadcast discovery and also fills a shared
 * queue with every address in each local subnet. Range search fills the queue from a start-to-end
 * range, and manual search probes one address directly. Eight worker tasks drain the queue: each
 * skips addresses already saved under RootGroup, pings the rest and runs protocol probes in a
 * fixed order, and adds hits to a result collection keyed by IP. A one-shot timer and the
 * finished-IP count together drive the progress bar. CheckSearchResult then copies the ticked
 * results into AddDeviceList for the caller.
 */
using Newtonsoft.Json;
using lanlaLia.Common;
using lanlaLia.Interface;
using static lanlaLia.Interface.DeviceTypeEnum;
using lanlaLia.Model;
using lanlaLia.Properties;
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
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace lanlaLia.ViewModel
{
    public class AddDeviceVM : ViewModelBase
    {
        #region Private Members
        /// <summary>
        /// Lock shared with WPF through EnableCollectionSynchronization. Worker threads add or
        /// replace result items only while holding it, so the bound list view can enumerate the
        /// collection from the UI thread at the same moment.
        /// </summary>
        private object _lockSearchResultColleObj = new object();

        /// <summary>
        /// Search mode flags bound to the dialog. The constructor turns auto mode on, and of the
        /// three only IsAutoSearch is read here, to decide whether broadcast discoveries get probed
        /// at all.
        /// </summary>
        private bool _isAutoSearch;
        private bool _isManualSearch;
        private bool _isRangeSearch;
        /// <summary>
        /// Cache of the tri-state check box value. The getter recomputes it from the results on
        /// every read, so it is only trusted inside the setter's comparison.
        /// </summary>
        private bool? _isCheckedAll;

        private GroupVM _rootGroup;

        /// <summary>
        /// Built only in the RootGroup setter, so RootGroup must be assigned before any search or
        /// broadcast event runs; every lookup goes through ContainsSavedIpAdress.
        /// </summary>
        private Dictionary<string, DeviceVM> _existAllDeviceDict; //預先建立已存在的device IP address dictionary，加快之後搜尋時的速度

        private double _searchProgressValue;
        private string _searchProgressStatusText;
        private string _searchProgressTooltip;
        /// <summary>
        /// One-shot timer that reschedules itself from its own callback, giving roughly five ticks
        /// one second apart per search.
        /// </summary>
        private Timer _progressTimer;

        /// <summary>
        /// Addresses produced for the last range search; the queue is built from a copy of this
        /// list.
        /// </summary>
        private List<string> _rangeIpList;

        private Visibility _searchSettingVisibility;
        private Visibility _searchResultVisibility;
        private Visibility _searchLoadingVisibility;
        private Visibility _searchProgressVisibility;
        private Visibility _searchRefreshVisibility;

        /// <summary>
        /// Backing list for the result view. Items arrive from worker threads, so every change to
        /// it is made under _lockSearchResultColleObj.
        /// </summary>
        private ObservableCollection<DeviceVM> _searchResultColle;
        /// <summary>
        /// Filled only by CheckSearchResult from the ticked results; the owning window reads it
        /// after the dialog closes.
        /// </summary>
        private List<DeviceVM> _addDeviceList;

        //Search Task related.
        private ConcurrentQueue<string> _searchIpQueue;
        /// <summary>
        /// Gate for idle workers. A worker that finds the queue empty resets it and blocks; each
        /// search sets it after filling the queue, which wakes all eight workers together.
        /// </summary>
        private ManualResetEventSlim _evSearchStatus = new ManualResetEventSlim(false);
        /// <summary>
        /// Fixed pool of SEARCH_TASK_COUNT workers, refilled by CreateNewSearchTasks and awaited by
        /// StopSearchDevice.
        /// </summary>
        private Task[] _searchTasks = new Task[SEARCH_TASK_COUNT];
        /// <summary>
        /// Recreated per search. Every probe and worker loop polls it between slow steps, so
        /// cancelling stops work at the next check rather than mid-read.
        /// </summary>
        private CancellationTokenSource _searchTaskCancelTS;
        private const int SEARCH_TASK_COUNT = 8;

        /// <summary>
        /// Number of addresses queued for the current search; zero until the queue is built, and
        /// while it is zero only the timer moves the bar.
        /// </summary>
        private int _totalSearchIpCount = 0;
        /// <summary>
        /// Incremented with Interlocked by the workers, one per address dequeued and handled;
        /// volatile so UpdateSearchProgress reads the latest count from any thread.
        /// </summary>
        private volatile int _finishedSearchIpCount = 0;

        //Avoid add same device to search result collection.
        private ConcurrentDictionary<string, DeviceVM> _searchResultDict;

        /// <summary>
        /// The timer's share of the bar grows over this many one-second ticks and tops out at 5
        /// percent.
        /// </summary>
        private const int SEARCH_TIMER_PROGRESS_SPAN = 5; //second
        private double _searchTimeProgressElapsed;

        /// <summary>
        /// Placeholder meaning "no map". It is offered first in every result's map list and
        /// selected by default; CheckSearchResult turns it back into null before handing devices
        /// out.
        /// </summary>
        private MapDataVM _noMapVM;
        #endregion

        /// <summary>
        /// The timer is created stopped (both times Infinite) and only starts through
        /// StartProgress.
        /// </summary>
        public AddDeviceVM()
        {
            _isAutoSearch = true;

            _addDeviceList = new List<DeviceVM>();
            _searchResultColle = new ObservableCollection<DeviceVM>();
            _progressTimer = new Timer(On_ProgressTimer_Up, null, Timeout.Infinite, Timeout.Infinite);

            _searchIpQueue = new ConcurrentQueue<string>();

            _noMapVM = new MapDataVM() { Name = (string)Application.Current.FindResource("str_NoMap") };

            SearchResultVisibility = Visibility.Hidden;
            SearchProgressVisibility = Visibility.Hidden;

            // The view and the synchronization lock must both be tied to the same collection
            // instance, which is why _searchResultColle is never reassigned, only cleared.
            SearchResultCollectionView = CollectionViewSource.GetDefaultView(_searchResultColle);
            BindingOperations.EnableCollectionSynchronization(_searchResultColle, _lockSearchResultColleObj);
        }

        #region Properties
        public GroupVM RootGroup
        {
            get
            {
                return _rootGroup;
            }
            set
            {
                // Every assignment rebuilds the lookup from scratch. When two saved devices share
                // an IP, the first one met is kept; a null group leaves an empty lookup, so no
                // address counts as already saved.
                _rootGroup = value;

                _existAllDeviceDict = new Dictionary<string, DeviceVM>();
                if (_rootGroup != null)
                {
                    foreach (DeviceVM vm in _rootGroup.DeviceColle)
                    {
                        // Guards against duplicate keys, since Dictionary.Add would throw on a
                        // second device with the same IP.
                        if (!_existAllDeviceDict.ContainsKey(vm.IpAddress))
                        {
                            _existAllDeviceDict.Add(vm.IpAddress, vm);
                        }
                    }
                }

                this.RaisePropertyChanged("RootGroup");
            }
        }

        public bool IsAutoSearch
        {
            get
            {
                return _isAutoSearch;
            }
            set
            {
                _isAutoSearch = value;
                this.RaisePropertyChanged("IsAutoSearch");
            }
        }

        public bool IsManualSearch
        {
            get
            {
                return _isManualSearch;
            }
            set
            {
                _isManualSearch = value;
                this.RaisePropertyChanged("IsManualSearch");
            }
        }

        public bool IsRangeSearch
        {
            get
            {
                return _isRangeSearch;
            }
            set
            {
                _isRangeSearch = value;
                this.RaisePropertyChanged("IsRangeSearch");
            }
        }

        public Visibility SearchSettingVisibility
        {
            get
            {
                return _searchSettingVisibility;
            }
            set
            {
                _searchSettingVisibility = value;
                this.RaisePropertyChanged("SearchSettingVisibility");
            }
        }

        public Visibility SearchResultVisibility
        {
            get
            {
                return _searchResultVisibility;
            }
            set
            {
                _searchResultVisibility = value;
                this.RaisePropertyChanged("SearchResultVisibility");
            }
        }

        public Visibility SearchLoadingVisibility
        {
            get
            {
                return _searchLoadingVisibility;
            }
            set
            {
                _searchLoadingVisibility = value;
                this.RaisePropertyChanged("SearchLoadingVisibility");
            }
        }

        public Visibility SearchProgressVisibility
        {
            get
            {
                return _searchProgressVisibility;
            }
            set
            {
                _searchProgressVisibility = value;
                this.RaisePropertyChanged("SearchProgressVisibility");
            }
        }

        public Visibility SearchRefreshVisibility
        {
            get
            {
                return _searchRefreshVisibility;
            }
            set
            {
                _searchRefreshVisibility = value;
                this.RaisePropertyChanged("SearchRefreshVisibility");
            }
        }

        public bool? IsCheckedAll
        {
            get
            {
                // Counts ticked results on every read. Example: 3 results with 1 ticked gives null
                // (indeterminate), 3 of 3 gives true, and an empty list gives false because the
                // count is 0.
                int checkCount = 0;
                foreach (DeviceVM vm in _searchResultColle)
                {
                    if (vm.IsChecked)
                    {
                        checkCount++;
                    }
                }

                if (checkCount == 0)
                {
                    _isCheckedAll = false;
                }
                else
                {
                    if (checkCount == _searchResultColle.Count)
                    {
                        _isCheckedAll = true;
                    }
                    else //null is indeterminate
                    {
                        _isCheckedAll = null;
                    }
                }

                return _isCheckedAll;
            }
            set
            {
                // When the value is unchanged, only the notification is raised, so a check box
                // that toggled itself re-reads the computed state from the getter.
                if (_isCheckedAll == value)
                {
                    this.RaisePropertyChanged("IsCheckedAll");
                }
                else
                {
                    _isCheckedAll = value;

                    // Clicking the check box from true can cycle it to null; that case unticks
                    // every result, so the indeterminate state never comes from the setter.
                    if (_isCheckedAll == null)
                    {
                        foreach (DeviceVM vm in _searchResultColle)
                        {
                            vm.IsChecked = false;
                        }
                    }
                    else if (value != null)
                    {
                        // True or false is copied onto every result in the list.
                        foreach (DeviceVM vm in _searchResultColle)
                        {
                            vm.IsChecked = (bool)value;
                        }
                    }
                    this.RaisePropertyChanged("IsCheckedAll");
                }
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
                this.RaisePropertyChanged("SearchProgressValue");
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
                this.RaisePropertyChanged("SearchProgressStatusText");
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
                // Also raises the tooltip change because its text is built from this count.
                _totalSearchIpCount = value;
                this.RaisePropertyChanged("TotalSearchIpCount");
                this.RaisePropertyChanged("SearchProgressToolTip");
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
                // Workers bypass this setter and increment the field with Interlocked;
                // UpdateSearchProgress raises the change notifications for them.
                _finishedSearchIpCount = value;
                this.RaisePropertyChanged("FinishedSearchIpCount");
                this.RaisePropertyChanged("SearchProgressToolTip");
            }
        }

        /// <summary>
        /// 自動搜尋狀態下，進度列會顯示"完成的數量/全部數量"
        /// </summary>
        public string SearchProgressToolTip
        {
            get
            {
                // Built fresh on every read from the two counters; for example 37 finished of 254
                // queued reads "37/254". The stored field is overwritten each time.
                _searchProgressTooltip = string.Format(string.Format("{0}/{1}", FinishedSearchIpCount, TotalSearchIpCount));
                return _searchProgressTooltip;
            }
            set
            {
                _searchProgressTooltip = value;
                this.RaisePropertyChanged("SearchProgressToolTip");
            }
        }

        public ObservableCollection<MapDataVM> SelectMapDataColle { get; set; }

        public ICollectionView SearchResultCollectionView { get; private set; }

        /// <summary>
        /// 給畫面顯示搜尋結果用的
        /// </summary>
        public ObservableCollection<DeviceVM> SearchResultColle
        {
            get
            {
                return _searchResultColle;
            }
        }

        /// <summary>
        /// 搜尋結果有打勾的項目，給結束對話框關閉後，外部視窗判斷用
        /// </summary>
        public List<DeviceVM> AddDeviceList
        {
            get
            {
                return _addDeviceList;
            }
        }
        #endregion

        public bool CheckNetworkConnection()
        {
            // Returns the platform's own network availability check; no probe is sent to any
            // device.
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// 按下Add device view中的Auto search button，要顯示進度條(此方法為啟動進度條本身)
        /// </summary>
        public void SearchDevice()
        {
            // Switches the dialog to the result view and restarts the progress timer before any
            // discovery starts.
            ShowSearchResultView();

            //一開始就先用PJLink及JsonRPC倆種broadcast來查詢看看有無設備
            PJLinkCtrl.SearchCompleted += On_PJLinkCtrl_SearchCompleted;
            PJLinkCtrl.SearchFoundDevice += On_PJLinkCtrl_SearchFoundDevice;
            PJLinkCtrl.BeginSearch();
            this.BroadcastMsg("Broadcast", "PJLinkCtrl", "BeginSearch");

            JsonRpcCtrl.SearchCompleted += On_JsonRpc_SearchCompleted;
            JsonRpcCtrl.SearchFoundDevice += On_JsonRpc_SearchFoundDevice;
            JsonRpcCtrl.BegingSearch();
            this.BroadcastMsg("Broadcast", "JsonRpcCtrl", "BeginSearch");

            //開始掃描所有的網段IP
            Task.Factory.StartNew(() =>
            {
                //創好搜尋任務待命用
                CreateNewSearchTasks();

                //取得主機的subnet內所有IP放到ip queue裡面處理
                List<string> allIPList = new List<string>();

                List<IPAddress> activeIPList = IPAddressExtensions.GetAllAddressList();
                BroadcastMsg("Scan", "AutoSearch", $"Get active address. Count:{activeIPList.Count}");
                foreach (IPAddress addr in activeIPList)
                {
                    // Each active local address adds every host in its subnet.
                    allIPList.AddRange(IPAddressExtensions.GetAllIPsBySubnetMask(addr));
                }

                //移除重複部分
                BroadcastMsg("Scan", "AutoSearch", $"Distinct...");
                // Two adapters on the same subnet would otherwise queue each address twice, which
                // would also inflate the total count used for progress.
                allIPList = allIPList.Distinct().ToList();

                _searchIpQueue = new ConcurrentQueue<string>(allIPList);
                // Total is set only after de-duplication, so the percentage is computed against
                // the real number of distinct addresses.
                TotalSearchIpCount = _searchIpQueue.Count;
                BroadcastMsg("Scan", "AutoSearch", $"All IP Count:{TotalSearchIpCount}");

                // Wakes the parked workers now that the new queue is in place.
                _evSearchStatus.Set();
            });
        }

        /// <summary>
        /// 按下Add device view中的Manual search button，要顯示進度條，轉圈圈(此方法為啟動進度條本身)
        /// </summary>
        public void SearchDevice(string manualIP)
        {
            // An address that is already saved is only reported; no progress or probe starts.
            if (ContainsSavedIpAdress(manualIP))
            {
                string warning = (string)Application.Current.FindResource("str_WarningProjectorExist");
                warning += $"\n{manualIP}";
                MessageDialog.Show(warning);
            }
            else
            {
                // Manual search does not go through CreateNewSearchTasks, yet the probes poll the
                // token and the add step uses the result lookup, so both are created here.
                _searchTaskCancelTS = new CancellationTokenSource();
                _searchResultDict = new ConcurrentDictionary<string, DeviceVM>();

                //設定搜尋的總IP數量為1
                TotalSearchIpCount = 1;
                ShowSearchResultView();

                DeviceVM vm = new DeviceVM(new DeviceModel() { IpAddress = manualIP });
                // Ticked by default, so a device found by a manual search is included by
                // CheckSearchResult unless the user unticks it.
                vm.IsChecked = true;
                try
                {
                    // Probe chain for one address: port 23, port 4023, the probe named OCH, CGI,
                    // Calibre, PJLink, then Vioso. The first probe that succeeds adds the device
                    // and ends the chain. Each probe also sets DeviceType, so after a failed chain
                    // the vm holds the last probe's type.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                        // 增加支援 EK/EU
                        if (TryMivatixProtocol(vm))
                        {
                            AddDeviceToSearchResultCollection(vm);
                        }
                        else if ((vm.RS232_Port = 4023) == 4023 && TryMivatixIfpProtocol(vm))
                        {
                            AddDeviceToSearchResultCollection(vm);
                        }
                        else if (TryOCHProtocol(vm))
                        {
                            AddDeviceToSearchResultCollection(vm);
                        }
                        else if (TryCGIProtocol(vm))
                        {
                            AddDeviceToSearchResultCollection(vm);
                        }
                        else if (TryCalibreProtocol(vm))
                        {
                            AddDeviceToSearchResultCollection(vm);
                        }
                        else if (TryPJLinkProtocol(vm))
                        {
                            AddDeviceToSearchResultCollection(vm);
                        }
                        else if (TryViosoProtocol(vm))
                        {
                            AddDeviceToSearchResultCollection(vm);
                        }
                        else
                        {
                            //Not support, show prompt message and stop progress bar
                            string str_ErrorConnectFail = (string)Application.Current.FindResource("str_ErrorConnectFail");
                            MessageDialog.Show(str_ErrorConnectFail);
                        }
                        }
                        catch (Exception)
                        {
                            // A probe that throws, including an aggregate exception from a
                            // blocking wait, ends the chain with the same connection error
                            // message.
                            MessageDialog.Show((string)Application.Current.FindResource("str_ErrorConnectFail"));
                        }
                        // Runs after success, failure or exception alike, so the bar always
                        // finishes and the refresh button returns.
                        StopProgress();
                    });
                }
                catch (Exception ex)
                {
                    //Not support, show prompt message and stop progress bar
                    string str_ErrorConnectFail = (string)Application.Current.FindResource("str_ErrorConnectFail");
                    MessageDialog.Show(str_ErrorConnectFail);
                    StopProgress();
                }
            }
        }

        /// <summary>
        /// 按下Add device view中的Range search button，要顯示進度條，轉圈圈(此方法為啟動進度條本身)
        /// </summary>
        public void SearchDevice(string startIP, string endIP)
        {
            // A bad or out-of-order pair only shows a warning and leaves the dialog on the
            // settings view.
            if (!IPAddressExtensions.ValidateStartAndEnd(startIP, endIP))
            {
                string warning = (string)Application.Current.FindResource("str_WrongIP");
                MessageDialog.Show(warning);
            }
            else
            {
                ShowSearchResultView();

                Task.Factory.StartNew(() =>
                {
                    //創好搜尋任務待命用
                    CreateNewSearchTasks();

                    this.BroadcastMsg("Scan", "RangeSearch", $"From:{startIP}, To:{endIP}");

                    // The list is built on the background task because a wide range can hold many
                    // addresses.
                    _rangeIpList = IPAddressExtensions.GetAllIPsInRange(startIP, endIP);

                    this.BroadcastMsg("Scan", "RangeSearch", $"All IP Count:{_rangeIpList.Count}");

                    _searchIpQueue = new ConcurrentQueue<string>(_rangeIpList);
                    TotalSearchIpCount = _searchIpQueue.Count;

                    // Same hand-off as auto search: the queue is replaced first, then the event
                    // wakes the workers.
                    _evSearchStatus.Set();
                });
            }
        }

        public void StopSearchDevice()
        {
            //Cancel PJLink
            PJLinkCtrl.SearchCompleted -= On_PJLinkCtrl_SearchCompleted;
            PJLinkCtrl.SearchFoundDevice -= On_PJLinkCtrl_SearchFoundDevice;
            PJLinkCtrl.StopSearch();

            //Cancel JsonRPC search request.
            JsonRpcCtrl.SearchCompleted -= On_JsonRpc_SearchCompleted;
            JsonRpcCtrl.SearchFoundDevice -= On_JsonRpc_SearchFoundDevice;
            JsonRpcCtrl.StopSearch();

            // Each result drops its PJLink search connection and its retry handler, so a retry
            // clicked after stopping does nothing.
            foreach (DeviceVM vm in this.SearchResultColle)
            {
                vm.ClearPJLinkSearchConnection();
                vm.CommandAction = null;
            }

            //Cancel search tasks.
            try
            {
                // Null when no search has run yet, in which case there are no workers to cancel.
                if (_searchTaskCancelTS != null)
                {
                    _searchTaskCancelTS.Cancel();
                    this.BroadcastMsg("", "StopSearchDevice", "Cancel request");

                    // Workers only notice cancellation between probe steps, so a probe already
                    // blocked on the network finishes first. The wait is capped at 30 seconds; if
                    // tasks ended as cancelled, WaitAll throws and the catch below logs it.
                    bool isWaitSuccess = Task.WaitAll(_searchTasks, 30*1000);
                    if (isWaitSuccess)
                        this.BroadcastMsg("", "StopSearchDevice", "Stop completed");
                    else
                        this.BroadcastMsg("", "StopSearchDevice", "Wait task timeout");
                }
            }
            catch (Exception ex)
            {
                this.BroadcastMsg("", "StopSearchDevice", $"Error:{ex.Message}");
            }
        }

        /// <summary>
        /// SearchListView中的CheckBox clicked事件發生後，讓外部窗格可判斷Check all按鈕是否要打勾
        /// </summary>
        public void UpdateCheckAllState()
        {
            this.RaisePropertyChanged("IsCheckedAll");
        }

        public void StartProgress()
        {
            // Resets the bar, the total and the timer's share so a new search starts from zero;
            // the finished count is reset only by Clear.
            SearchProgressValue = 0;
            TotalSearchIpCount = 0;
            _searchTimeProgressElapsed = 0;
            SearchProgressStatusText = (string)Application.Current.FindResource("str_Searching");
            // Fires the first tick after 1 ms with no period; each tick then schedules the next
            // one itself.
            _progressTimer.Change(1, -1);
        }

        public void StopProgress()
        {
            // Forces the bar to full and marks the timer's share as complete, so a tick that is
            // already pending adds nothing further.
            SearchProgressValue = 100;
            _searchTimeProgressElapsed = SEARCH_TIMER_PROGRESS_SPAN;
            // Cancels any tick still scheduled.
            _progressTimer.Change(-1, -1);
            ShowSearchFinished();
        }

        public void CheckSearchResult()
        {
            try
            {
                // Rebuilt from scratch on each call, so calling it twice does not duplicate
                // entries.
                AddDeviceList.Clear();

                foreach (DeviceVM vm in SearchResultColle)
                {
                    if (vm.IsChecked)
                    {
                        if (vm.IsUsePJLink)
                        {
                            // A device found with a rejected PJLink password is probed again, and
                            // its stored password is encrypted whether or not that retry succeeds.
                            if (vm.IsPJLinkPasswordError)
                            {
                                TryPJLinkProtocol(vm);
                            }
                            vm.PJLinkEncryptPassword = DataProtectionHelper.EncryptData(vm.PJLinkPassword);
                        }

                        if (vm.IsJsonRpcSupport && vm.JsonRpcPassword != "")
                        {
                            // Blocks for up to 3 seconds per ticked device; a slower connect
                            // carries on in the background while the loop moves on.
                            vm.ConnectJsonRpcAsync(vm.JsonRpcPassword).Wait(3000);
                        }

                        // The "no map" placeholder exists only for the dialog; callers see null
                        // instead.
                        if (vm.SelectedMapData == _noMapVM)
                        {
                            vm.SelectedMapData = null;
                        }

                        AddDeviceList.Add(vm);
                    }
                }
            }
            catch (Exception ex)
            {
                this.BroadcastMsg("", "CheckSearchResult", $"Error:{ex.Message}");
            }
        }

        public void Clear()
        {
            _searchResultColle.Clear();
            // Assumes a search has already created the lookup; Clear runs between searches to
            // reset the dialog.
            _searchResultDict.Clear();
            AddDeviceList.Clear();
            // The fields are written directly, so no change notification is raised for the
            // counters here.
            _totalSearchIpCount = _finishedSearchIpCount = 0;
            // With the collection already empty this only resets the cached state and raises the
            // change.
            this.IsCheckedAll = false;
        }

        #region Private Methods
        private void On_PJLinkCtrl_SearchFoundDevice(DeviceModel foundDevice)
        {
            // Addresses already saved are ignored before any probing.
            if (ContainsSavedIpAdress(foundDevice.IpAddress))
            {
                return;
            }

            // Broadcast hits are probed only in auto mode; range and manual searches ignore them.
            if (this.IsAutoSearch)
            {
                DeviceVM vm = new DeviceVM(foundDevice);
                // Probing blocks for seconds, so it runs on its own task and the discovery event
                // returns at once. The port 23 probe is tried before PJLink, so a device answering
                // both is added with the richer port 23 details.
                Task.Factory.StartNew(() =>
                {
                    if (TryMivatixProtocol(vm) || TryPJLinkProtocol(vm))
                    {
                        AddDeviceToSearchResultCollection(vm);
                    }
                });
            }
        }

        private void On_PJLinkCtrl_SearchCompleted()
        {
        }

        private void On_JsonRpc_SearchFoundDevice(DeviceModel foundDevice)
        {
            // Same filter as the PJLink handler: saved addresses are ignored.
            if (ContainsSavedIpAdress(foundDevice.IpAddress))
            {
                return;
            }

            if (this.IsAutoSearch)
            {
                DeviceVM vm = new DeviceVM(foundDevice);
                Task.Run(() =>
                {
                    // Only the port-based probe runs here. Its port stays at the discovered
                    // model's value, or defaults to 4023 when that is not set.
                    if (TryMivatixIfpProtocol(vm))
                    {
                        AddDeviceToSearchResultCollection(vm);
                    }
                });
            }
        }

        private void On_JsonRpc_SearchCompleted()
        {
        }

        private void On_ProgressTimer_Up(object state)
        {
            // Trace: the first tick comes 1 ms after start and lifts elapsed from 0 to 1; four
            // more ticks, one second apart, bring it to 5. The next tick finds elapsed at the
            // span, does not reschedule, and so the timer stops about 5 seconds after start.
            if (_searchTimeProgressElapsed < SEARCH_TIMER_PROGRESS_SPAN)
            {
                _searchTimeProgressElapsed++;
                _progressTimer.Change(1000, Timeout.Infinite);
            }
            else
            {
                _searchTimeProgressElapsed = SEARCH_TIMER_PROGRESS_SPAN;
            }
            // Every tick updates the bar, including the last one, which lets the completion check
            // see the timer as finished.
            UpdateSearchProgress();
        }

        /// <summary>
        /// A retry clears the old PJLink connection, then tries Mivatix on port 23 before PJLink,
        /// off the UI thread. It always returns true.
        /// </summary>
        private bool On_DeviceVM_CommandAction(string cmdKey, DeviceVM sender)
        {
            // Any other command key is ignored but still reported as handled.
            if (cmdKey == "CmdRetryGetSearchInformation")
            {
                Task.Factory.StartNew(() =>
                {
                    sender.ClearPJLinkSearchConnection();
                    if (!TryMivatixProtocol(sender))
                    {
                        TryPJLinkProtocol(sender);
                    }
                });
            }
            return true;
        }

        private void ShowSearchResultView()
        {
            // Every search path runs through here: settings hidden, progress and results shown,
            // refresh hidden, and the progress state reset.
            SearchSettingVisibility = Visibility.Hidden;
            SearchProgressVisibility = SearchResultVisibility = Visibility.Visible;
            SearchRefreshVisibility = Visibility.Collapsed;
            StartProgress();
        }

        private void ShowSearchFinished()
        {
            // The status text depends only on whether any result was found at the moment this
            // runs.
            if (_searchResultColle.Count > 0)
            {
                SearchProgressStatusText = (string)Application.Current.FindResource("str_Searchresult");
            }
            else
            {
                SearchProgressStatusText = (string)Application.Current.FindResource("str_NoSearchResult");
            }

            // The refresh button returns and the bar is hidden.
            SearchRefreshVisibility = Visibility.Visible;
            SearchProgressVisibility = Visibility.Hidden;
        }

        /// <summary>
        /// Starts a PJLink query and waits up to 5 seconds for IsPJLinkConnected to get a value. A
        /// timeout leaves it null, which counts as failure. A device that refused the password is
        /// found all the same, with IsPJLinkPasswordError set, so that it can be added with the
        /// right password.
        /// </summary>
        private bool TryPJLinkProtocol(DeviceVM vm)
        {
            // The type is set before the query starts and stays on the vm even when the probe
            // fails.
            vm.DeviceType = DeviceType.PJLinkV1;

            vm.BeginGetPJLinkSearchInformation();
            // The return value is not used. The decision depends only on IsPJLinkConnected and
            // IsPJLinkPasswordError.
            bool isTimeout = SpinWait.SpinUntil(() => vm.IsPJLinkConnected.HasValue, 5000);

            // A rejected password counts as found so the device reaches the results, where the
            // user can enter the right password.
            if (vm.IsPJLinkConnected.GetValueOrDefault() || vm.IsPJLinkPasswordError)
            {
                // The search connection is cleared on success only; on failure the vm is left as
                // it is.
                vm.ClearPJLinkSearchConnection();
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool TryMivatixProtocol(DeviceVM vm)
        {
            // Timing pairs used only for the log text; each slow step restarts tTotalStart and
            // logs the span it took.
            DateTime tTotalStart = DateTime.Now;
            TimeSpan tTotalSpan = DateTime.Now - tTotalStart;
            try
            {
                var methodName = "TryMivatixProtocol";
                string procMsg = "Start -> ";

                // Default type for any device that answers on port 23; the type query below can
                // replace it.
                vm.DeviceType = DeviceType.MivatixProjectorRS232;
                int port = 23;
                RS232 rs232 = new RS232(vm.IpAddress, useTelnet: true, port);
                // The power read first goes out without the init packet. The loop turns the packet
                // on partway through its retries.
                rs232.WriteInitPacket = false;

                tTotalStart = DateTime.Now;
                //Test alive...
                if (!rs232.Alive())
                {
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Alive false. Take time:{tTotalSpan}";
                    this.BroadcastMsg(vm.IpAddress, methodName, procMsg);
                    return false;
                }
                // Each cancellation check returns false, so a device caught mid-probe is never
                // added.
                tTotalSpan = DateTime.Now - tTotalStart;
                procMsg += $"Alive! Take time:{tTotalSpan} -> ";
                if (_searchTaskCancelTS.IsCancellationRequested)
                    return false;

                tTotalStart = DateTime.Now;
                // Read prompt first
                string response = rs232.Read("");
                tTotalSpan = DateTime.Now - tTotalStart;
                procMsg += $"Read propmpt. Take time:{tTotalSpan} -> ";
                if (_searchTaskCancelTS.IsCancellationRequested)
                    return false;

                //Test this is an Mivatix device
                int repeatCount = 4; //Read Power repeat count
                tTotalStart = DateTime.Now;
                // Up to five reads of the command the log calls Read Power: the first one here and
                // four retries while the reply stays empty. Trace: read 1 and retries 1 and 2 go
                // without the init packet; after retry 2 the count is 2 and the packet is switched
                // on, so retries 3 and 4 send it.
                response = rs232.Read("~00124 1");

                // This exact reply is treated as no reply, so the retry loop keeps going.
                if (response == "SUCCESSFU LCONNECTION") //修正K2 Active Text「illuminance ntegra XL」
                    response = "";

                while (response == "" && repeatCount > 0)
                {
                    if (_searchTaskCancelTS.IsCancellationRequested)
                        return false;

                    response = rs232.Read("~00124 1");

                    if (response == "SUCCESSFU LCONNECTION") //修正K2 Active Text「illuminance ntegra XL」
                        response = "";

                    repeatCount--;

                    if (repeatCount == 2)
                        rs232.WriteInitPacket = true;
                    procMsg += $"Read Power repeat:{repeatCount} -> ";
                }

                tTotalSpan = DateTime.Now - tTotalStart;
                procMsg += $"Read Power:{response}. Take time:{tTotalSpan} -> ";

                string keyString = "OK";   //OK

                // Any reply containing OK in any case counts as a match, for example "ok" or
                // "OK1"; an empty reply after all five reads fails the probe.
                if (response.ToUpper().Contains(keyString))
                {
                    vm.BrandText = "Mivatix";
                    vm.Name = vm.IpAddress;
                    // Port 23 is stored on the vm only once the device has answered.
                    vm.RS232_Port = port;

                    // Short pause before the type query, which follows straight after the power
                    // reads.
                    System.Threading.Thread.Sleep(500);

                    tTotalStart = DateTime.Now;
                    string response2 = rs232.Read("~00149 1");
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read Device Type. Take time:{tTotalSpan} -> ";
                    if (_searchTaskCancelTS.IsCancellationRequested)
                        return false;

                    //Get device type
                    if (response2 == "OK3")
                    {
                        //If response 3, it will be AIO、AIO L 、Marco Plus、Marco P1
                        vm.DeviceType = DeviceType.MivatixAIOLEDRS232;
                        procMsg += $"DeviceType = AIO LED -> ";

                        //Remark:if response is AIO 2020 or AIO 161, it will return "SUCCESSFU LCONNECTION"

                        if (rs232.WriteInitPacket == false)
                        {
                            //If response 3 and false write init packet sign, it will be AIO163
                            vm.DeviceType = DeviceType.MivatixAIO163LEDRS232;
                            procMsg += $"DeviceType = AIO 163 LED -> ";
                        }
                    }
                    else if (response2 == "OK2")
                    {
                        vm.DeviceType = DeviceType.MivatixIFPRS232;
                        procMsg += $"DeviceType = IFP -> ";
                    }
                    else if (response2 == "OK4") //AUD
                    {
                        vm.DeviceType = DeviceType.MivatixFPRS232;
                        procMsg += $"DeviceType = FP -> ";
                    }
                    else if (response2 == "OK1")
                    {
                        //|DBC port 23 will return OK1. DBC port 4025 will return rs232.Read(Command.MIVATIX_RS232_READ_CONTROL_DEVICE) = OK51

                        vm.DeviceType = DeviceType.MivatixProjectorRS232;
                        procMsg += $"DeviceType = Projector -> ";
                    }
                    else if (response2 == "OK5")
                    {

                        vm.DeviceType = DeviceType.MivatixCtrlHub;
                        procMsg += $"DeviceType = OCHub -> ";
                    }
                    else
                    {
                        procMsg += $"Device Type response:{response2} -> ";

                        response2 = rs232.Read("~00149 1");
                        procMsg += $"Device Type double check:{response2} -> ";
                        if (response2.IndexOf("ERR", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            return false;
                        }
                        else
                        {
                            //recheck OK off line
                            vm.DeviceType = DeviceType.MivatixProjectorRS232;
                            procMsg += $"DeviceType = Projector -> ";
                        }
                    }

                    tTotalStart = DateTime.Now;
                    //Check JsonRPC support
                    vm.ConnectJsonRpcAsync("").Wait(3000);

                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Check JsonRPC support:{vm.IsJsonRpcSupport.ToString()}. Take time:{tTotalSpan} -> ";

                    tTotalStart = DateTime.Now;
                    // AIO EU 回傳 MAC 為 XXXXXXXXXXXX，所以不使用 ControlHub 指令取得
                    string macAddresss = rs232.ReadMacAddress();
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read MAC Addr:{macAddresss}. Take time:{tTotalSpan} -> ";
                    // An empty or missing reply falls back to IPAddressExtensions.GetMacAddress;
                    // only a non-empty address is added to the list.
                    if ((macAddresss == "") || (macAddresss == null))
                    {
                        if (_searchTaskCancelTS.IsCancellationRequested)
                            return false;
                        macAddresss = IPAddressExtensions.GetMacAddress(vm.IpAddress);
                        procMsg += $"Get Mac Addr by ARP:{macAddresss}. Take time:{tTotalSpan} -> ";
                    }

                    if ((macAddresss != "") && (macAddresss != null))
                    {
                        vm.MacAddressList.Add(macAddresss);
                    }
                    tTotalStart = DateTime.Now;
                    string serialNumber = rs232.Read("~00353 1");

                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read Device SN:{serialNumber} Take time:{tTotalSpan} -> ";

                    // The serial is kept only when the reply contains OK, which is then stripped;
                    // "OK12345" becomes "12345".
                    if ((serialNumber != "") && (serialNumber != null) && (serialNumber.IndexOf("OK") >= 0))
                    {
                        vm.SerialNumber = serialNumber.Replace("OK", "");
                    }
                    tTotalStart = DateTime.Now;
                    string regulatoryModelName = rs232.Read("~00151 3");

                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read Device Regulatory model name:{regulatoryModelName} Take time:{tTotalSpan} -> ";
                    // The model name is kept for any non-empty reply, with every OK removed from
                    // it.
                    if ((regulatoryModelName != "") && (regulatoryModelName != null))
                    {
                        vm.RegulatoryModelName = regulatoryModelName.Replace("OK", "");
                    }
                }
                else
                {
                    procMsg += $"Finish";
                    this.BroadcastMsg(vm.IpAddress, methodName, procMsg);
                    return false;
                }
                procMsg += $"Finish";
                this.BroadcastMsg(vm.IpAddress, methodName, procMsg);
                return true;
            }
            catch (Exception ex)
            {
                this.BroadcastMsg("", "TryMivatixProtocol", $"Fail:{ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Same steps as TryMivatixProtocol, but on vm.RS232_Port, which defaults to 4023 when it
        /// is not set. The port is stored only through that default.
        /// </summary>
        private bool TryMivatixIfpProtocol(DeviceVM vm)
        {
            DateTime tTotalStart = DateTime.Now;
            TimeSpan tTotalSpan = DateTime.Now - tTotalStart;

            // Log lines from this probe are tagged TryMivatixProtocol2, which matches the step
            // name ProcessSearchIPQueue logs before calling it.
            var methodName = "TryMivatixProtocol2";
            string procMsg = "Start -> ";
            try
            {
                // Default type for a device that answers on this port; the type query below can
                // replace it.
                vm.DeviceType = DeviceType.MivatixIFPRS232;

                // A vm built from only an IP has no port yet and gets 4023. A port already on the
                // vm, such as one from a discovered model, is used as it is.
                if (vm.RS232_Port <= 0)
                {
                    vm.RS232_Port = 4023;
                }

                int port = vm.RS232_Port;
                RS232 rs232 = new RS232(vm.IpAddress, useTelnet: true, port);
                // Same power-read retry scheme as TryMivatixProtocol: no init packet at first,
                // switched on partway through the retries.
                rs232.WriteInitPacket = false;
                tTotalStart = DateTime.Now;
                //Test alive...
                if (!rs232.Alive())
                {
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Alive false. Take time:{tTotalSpan}";
                    this.BroadcastMsg(vm.IpAddress, methodName, procMsg);
                    return false;
                }
                tTotalSpan = DateTime.Now - tTotalStart;
                procMsg += $"Alive! Take time:{tTotalSpan} -> ";

                if (_searchTaskCancelTS.IsCancellationRequested)
                    return false;

                tTotalStart = DateTime.Now;
                // Read prompt first
                string response = rs232.Read("");
                tTotalSpan = DateTime.Now - tTotalStart;
                procMsg += $"Read propmpt. Take time:{tTotalSpan} -> ";

                if (_searchTaskCancelTS.IsCancellationRequested)
                    return false;

                //Test this is an Mivatix device
                int repeatCount = 4; //Read Power repeat count
                tTotalStart = DateTime.Now;
                response = rs232.Read("~00124 1");

                if (response == "SUCCESSFU LCONNECTION") //修正K2 Active Text「illuminance ntegra XL」
                    response = "";

                while (response == "" && repeatCount > 0)
                {
                    if (_searchTaskCancelTS.IsCancellationRequested)
                        return false;

                    response = rs232.Read("~00124 1");

                    if (response == "SUCCESSFU LCONNECTION") //修正K2 Active Text「illuminance ntegra XL」
                        response = "";

                    repeatCount--;

                    if (repeatCount == 2)
                        rs232.WriteInitPacket = true;

                    procMsg += $"Read Power repeat:{repeatCount} -> ";
                }

                tTotalSpan = DateTime.Now - tTotalStart;
                procMsg += $"Read Power:{response}. Take time:{tTotalSpan} -> ";

                string keyString = "OK";   //OK

                // The same match rule as the port 23 probe, but the port is not rewritten here; it
                // keeps the value chosen above.
                if (response.ToUpper().Contains(keyString))
                {
                    vm.BrandText = "Mivatix";
                    vm.Name = vm.IpAddress;

                    System.Threading.Thread.Sleep(500);

                    tTotalStart = DateTime.Now;
                    string response2 = rs232.Read("~00149 1");
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read Device Type. Take time:{tTotalSpan} -> ";

                    if (_searchTaskCancelTS.IsCancellationRequested)
                        return false;

                    //Get device type
                    if (response2 == "OK3")
                    {
                        //If response 3, it will be AIO、AIO L 、Marco Plus、Marco P1
                        vm.DeviceType = DeviceType.MivatixAIOLEDRS232;
                        procMsg += $"DeviceType = AIO LED -> ";

                        //Remark:if response is AIO 2020 or AIO 161, it will return "SUCCESSFU LCONNECTION"

                        if (rs232.WriteInitPacket == false)
                        {
                            //If response 3 and false write init packet sign, it will be AIO163
                            vm.DeviceType = DeviceType.MivatixAIO163LEDRS232;
                            procMsg += $"DeviceType = AIO 163 LED -> ";
                        }
                    }
                    else if (response2 == "OK2")
                    {
                        vm.DeviceType = DeviceType.MivatixIFPRS232;
                        procMsg += $"DeviceType = IFP -> ";
                    }
                    else if (response2 == "OK4") //AUD
                    {
                        vm.DeviceType = DeviceType.MivatixFPRS232;
                        procMsg += $"DeviceType = FP -> ";
                    }
                    else if (response2 == "OK1")
                    {
                        //|DBC port 23 will return OK1. DBC port 4025 will return rs232.Read(Command.MIVATIX_RS232_READ_CONTROL_DEVICE) = OK51

                        vm.DeviceType = DeviceType.MivatixProjectorRS232;
                        procMsg += $"DeviceType = Projector -> ";
                    }
                    else if (response2 == "OK5")
                    {

                        vm.DeviceType = DeviceType.MivatixCtrlHub;
                        procMsg += $"DeviceType = OCHub -> ";
                    }
                    else
                    {
                        procMsg += $"Device Type response:{response2} -> ";

                        // Same recheck as the port 23 probe: ERR rejects the device, any other
                        // reply becomes a projector.
                        response2 = rs232.Read("~00149 1");
                        procMsg += $"Device Type double check:{response2} -> ";
                        if (response2.IndexOf("ERR", StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            return false;
                        }
                        else
                        {
                            //recheck OK off line
                            vm.DeviceType = DeviceType.MivatixProjectorRS232;
                            procMsg += $"DeviceType = Projector -> ";
                        }
                    }
                    tTotalStart = DateTime.Now;
                    //Check JsonRPC support
                    vm.ConnectJsonRpcAsync("").Wait(3000);

                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Check JsonRPC support:{vm.IsJsonRpcSupport.ToString()}. Take time:{tTotalSpan} -> ";

                    tTotalStart = DateTime.Now;
                    // AIO EU 回傳 MAC 為 XXXXXXXXXXXX，所以不使用 ControlHub 指令取得
                    string macAddresss = rs232.ReadMacAddress();
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read MAC Addr:{macAddresss}. Take time:{tTotalSpan} -> ";
                    if ((macAddresss == "") || (macAddresss == null))
                    {
                        if (_searchTaskCancelTS.IsCancellationRequested)
                            return false;
                        macAddresss = IPAddressExtensions.GetMacAddress(vm.IpAddress);
                        procMsg += $"Get Mac Addr by ARP:{macAddresss}. Take time:{tTotalSpan} -> ";
                    }

                    if ((macAddresss != "") && (macAddresss != null))
                    {
                        vm.MacAddressList.Add(macAddresss);
                    }
                    tTotalStart = DateTime.Now;
                    string serialNumber = rs232.Read("~00353 1");
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read Device SN:{serialNumber} Take time:{tTotalSpan} -> ";

                    // As in the port 23 probe, the serial is kept only when the reply contains OK.
                    if ((serialNumber != "") && (serialNumber != null) && (serialNumber.IndexOf("OK") >= 0))
                    {
                        vm.SerialNumber = serialNumber.Replace("OK", "");
                    }
                    tTotalStart = DateTime.Now;
                    string regulatoryModelName = rs232.Read("~00151 3");
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read Device Regulatory model name:{regulatoryModelName} Take time:{tTotalSpan} -> ";
                    if ((regulatoryModelName != "") && (regulatoryModelName != null))
                    {
                        vm.RegulatoryModelName = regulatoryModelName.Replace("OK", "");
                    }
                }
                else
                {
                    procMsg += $"Finish";
                    this.BroadcastMsg(vm.IpAddress, methodName, procMsg);
                    return false;
                }
                procMsg += $"Finish";
                this.BroadcastMsg(vm.IpAddress, methodName, procMsg);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception logs under this probe's tag and the probe reports failure.
                this.BroadcastMsg("", methodName, $"Fail:{ex.Message}");
            }
            return false;
        }


        private bool TryCGIProtocol(DeviceVM vm)
        {
            vm.DeviceType = DeviceType.HQPro1000;
            bool isH1000 = false;
            // Blocks until CgiConnect finishes. If it faults, reading Result inside the
            // continuation faults the continuation, and Wait rethrows that to the caller as an
            // aggregate exception.
            vm.CgiConnect().ContinueWith(x =>
            {
                isH1000 = x.Result;
            }).Wait();

            return isH1000;
        }

        private bool TryViosoProtocol(DeviceVM vm)
        {
            // The type is set before connecting and stays on the vm if the connection fails; a
            // later probe in a chain overwrites it.
            vm.DeviceType = DeviceType.ViosoAnyStation;

            bool connectResult = false;
            ViosoRemoteCtrl viosoCtrl = new ViosoRemoteCtrl();
            // Reading Result blocks the calling thread until the connection attempt completes.
            connectResult = viosoCtrl.Connect(vm.IpAddress, ViosoRemoteCtrl.DEFAULT_PORT).Result;

            return connectResult;
        }

        private bool TryCalibreProtocol(DeviceVM vm)
        {
            vm.DeviceType = DeviceType.CalibreAIOLED;

            bool connectResult = false;
            // Runs synchronously; the vm keeps the Calibre type even when the connect fails.
            connectResult = vm.CalibreConnect();

            return connectResult;
        }

        /// <summary>
        /// 檢查投影機的IP是否已經存在，避免重複新增相同的project
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private bool ContainsSavedIpAdress(string ip)
        {
            DeviceVM vm;
            // An exact string match against saved addresses, so the same address written
            // differently, such as with leading zeros, is not recognised as saved.
            bool containsResult = _existAllDeviceDict.TryGetValue(ip, out vm);
            return containsResult;
        }

        private bool TryOCHProtocol(DeviceVM vm)
        {
            DateTime tTotalStart = DateTime.Now;
            TimeSpan tTotalSpan = DateTime.Now - tTotalStart;
            try
            {
                var methodName = "TryOCHProtocol";
                string procMsg = "Start -> ";

                // Default type on port 4023. Only an OK5 reply to the type query changes it, to
                // the control hub type.
                vm.DeviceType = DeviceType.MivatixProjectorRS232;

                // The port is fixed at 4023 and is not stored on the vm.
                int port = 4023;
                RS232 rs232 = new RS232(vm.IpAddress, useTelnet: true, port);
                // Same power-read retry scheme as the other two port-based probes.
                rs232.WriteInitPacket = false;

                tTotalStart = DateTime.Now;
                //Test alive...
                if (!rs232.Alive())
                {
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Alive false. Take time:{tTotalSpan}";
                    this.BroadcastMsg(vm.IpAddress, methodName, procMsg);
                    return false;
                }
                tTotalSpan = DateTime.Now - tTotalStart;
                procMsg += $"Alive! Take time:{tTotalSpan} -> ";

                if (_searchTaskCancelTS.IsCancellationRequested)
                    return false;

                tTotalStart = DateTime.Now;
                // Read prompt first
                string response = rs232.Read("");
                tTotalSpan = DateTime.Now - tTotalStart;
                procMsg += $"Read propmpt. Take time:{tTotalSpan} -> ";

                if (_searchTaskCancelTS.IsCancellationRequested)
                    return false;

                //Test this is an Mivatix device
                int repeatCount = 4; //Read Power repeat count
                tTotalStart = DateTime.Now;
                response = rs232.Read("~00124 1");

                if (response == "SUCCESSFU LCONNECTION") //修正K2 Active Text「illuminance ntegra XL」
                    response = "";

                while (response == "" && repeatCount > 0)
                {
                    if (_searchTaskCancelTS.IsCancellationRequested)
                        return false;

                    response = rs232.Read("~00124 1");

                    if (response == "SUCCESSFU LCONNECTION") //修正K2 Active Text「illuminance ntegra XL」
                        response = "";

                    repeatCount--;

                    if (repeatCount == 2)
                        rs232.WriteInitPacket = true;

                    procMsg += $"Read Power repeat:{repeatCount} -> ";
                }

                tTotalSpan = DateTime.Now - tTotalStart;
                procMsg += $"Read Power:{response}. Take time:{tTotalSpan} -> ";

                string keyString = "OK";   //OK

                if (response.ToUpper().Contains(keyString))
                {
                    vm.BrandText = "Mivatix";
                    vm.Name = vm.IpAddress;

                    System.Threading.Thread.Sleep(500);

                    tTotalStart = DateTime.Now;
                    string response2 = rs232.Read("~00149 1");
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read Device Type. Take time:{tTotalSpan} -> ";
                    if (_searchTaskCancelTS.IsCancellationRequested)
                        return false;

                    //Get device type
                    if (response2 == "OK5")
                    {
                        vm.DeviceType = DeviceType.MivatixCtrlHub;
                        procMsg += $"DeviceType = OCH -> ";
                    }

                    tTotalStart = DateTime.Now;
                    //Check JsonRPC support
                    vm.ConnectJsonRpcAsync("").Wait(3000);

                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Check JsonRPC support:{vm.IsJsonRpcSupport.ToString()}. Take time:{tTotalSpan} -> ";

                    tTotalStart = DateTime.Now;
                    // AIO EU 回傳 MAC 為 XXXXXXXXXXXX，所以不使用 ControlHub 指令取得
                    string macAddresss = rs232.ReadMacAddress();
                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read MAC Addr:{macAddresss}. Take time:{tTotalSpan} -> ";
                    if ((macAddresss == "") || (macAddresss == null))
                    {
                        if (_searchTaskCancelTS.IsCancellationRequested)
                            return false;
                        macAddresss = IPAddressExtensions.GetMacAddress(vm.IpAddress);
                        procMsg += $"Get Mac Addr by ARP:{macAddresss}. Take time:{tTotalSpan} -> ";
                    }

                    if ((macAddresss != "") && (macAddresss != null))
                    {
                        vm.MacAddressList.Add(macAddresss);
                    }
                    tTotalStart = DateTime.Now;
                    string serialNumber = rs232.Read("~00353 1");

                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read Device SN:{serialNumber} Take time:{tTotalSpan} -> ";

                    // Any non-empty serial reply is kept with OK stripped, without the OK check
                    // the other two probes make.
                    if ((serialNumber != "") && (serialNumber != null))
                    {
                        vm.SerialNumber = serialNumber.Replace("OK", "");
                    }
                    tTotalStart = DateTime.Now;
                    string regulatoryModelName = rs232.Read("~00151 3");

                    tTotalSpan = DateTime.Now - tTotalStart;
                    procMsg += $"Read Device Regulatory model name:{regulatoryModelName} Take time:{tTotalSpan} -> ";
                    if ((regulatoryModelName != "") && (regulatoryModelName != null))
                    {
                        vm.RegulatoryModelName = regulatoryModelName.Replace("OK", "");
                    }
                }
                else
                {
                    procMsg += $"Finish";
                    this.BroadcastMsg(vm.IpAddress, methodName, procMsg);
                    return false;
                }
                procMsg += $"Finish";
                this.BroadcastMsg(vm.IpAddress, methodName, procMsg);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception logs and returns false, leaving any fields already set on the vm.
                this.BroadcastMsg("", "TryOCHProtocol", $"Fail:{ex.Message}");
            }
            return false;
        }

        private bool PingDevice(string ip)
        {
            Ping ping = new Ping();
            PingOptions options = new PingOptions();
            // Sends a single echo request with fragmentation disabled.
            options.DontFragment = true;

            string data = "aaaaaoptomaaanbdaaaaaaqwertlaaaa";

            // The payload is the SHA-1 hash of a fixed ASCII string, so every ping carries the
            // same 20 bytes.
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            SHA1Managed sha1 = new SHA1Managed();
            byte[] sha1Buffer = sha1.ComputeHash(buffer);
            int timeout = 1000; //1 sec
            PingReply r = ping.Send(IPAddress.Parse(ip), timeout, sha1Buffer, options);
            // Any status other than Success, including a timeout after one second, counts as
            // unreachable, and that address is not probed further.
            if (r.Status != IPStatus.Success)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private void CreateNewSearchTasks()
        {
            // A fresh token and result lookup per search mean a cancel left over from an earlier
            // search does not stop the new workers.
            _searchTaskCancelTS = new CancellationTokenSource();
            _searchResultDict = new ConcurrentDictionary<string, DeviceVM>();

            for (int i = 0; i < SEARCH_TASK_COUNT; i++)
            {
                // The token passed to StartNew only prevents a task from starting if it is already
                // cancelled; once running, each loop polls the token itself.
                _searchTasks[i] = Task.Factory.StartNew(() => ProcessSearchIPQueue(), _searchTaskCancelTS.Token);
            }

            // Lets each new worker look at the queue once; finding it empty, it resets the event
            // and waits.
            _evSearchStatus.Set();
        }

        private void ProcessSearchIPQueue()
        {
            // Each worker loops until cancelled. An empty queue does not end it; the worker sleeps
            // on the event until the next search refills the queue.
            while (!_searchTaskCancelTS.IsCancellationRequested)
            {
                int count = _searchIpQueue.Count();

                if (count == 0)
                {
                    // Reset then Wait: a worker that reaches here after the queue has emptied
                    // blocks until some search sets the event again.
                    _evSearchStatus.Reset();
                    try
                    {
                        _evSearchStatus.Wait(_searchTaskCancelTS.Token);
                    }
                    catch (Exception ex)
                    {
                        // Cancelling the token makes Wait throw, which ends this worker.
                        return;
                    }
                }
                else
                {
                    string ip;
                    // TryDequeue can fail even after Count was non-zero, because another worker
                    // took the item first. That case goes back to the loop without counting an
                    // IP, so the finished count matches the number of IPs actually processed.
                    if (_searchIpQueue.TryDequeue(out ip))
                    {
                        var procMsg = "Start process -> ";
                        // Saved addresses count as finished without being pinged, so the bar still
                        // reaches 100 percent.
                        if (ContainsSavedIpAdress(ip))
                        {
                            Interlocked.Increment(ref _finishedSearchIpCount);
                            UpdateSearchProgress();

                            procMsg += "Skipped";
                            this.BroadcastMsg(ip, "ProcessSearchIPQueue", procMsg);
                            continue;
                        }

                        // A fresh vm is built for every address, so nothing carries over between
                        // probes of different IPs.
                        DeviceVM vm = new DeviceVM(new DeviceModel() { IpAddress = ip });

                        procMsg += "Ping device -> ";
                        // An unreachable address skips every probe but still counts as finished
                        // below.
                        if (PingDevice(vm.IpAddress))
                        {
                            // Returning on cancel ends the worker without counting this address,
                            // so after a stop the finished count can stay below the total.
                            if (_searchTaskCancelTS.IsCancellationRequested) return;

                            //Try Check Mivatix Device
                            procMsg += "TryMivatixProtocol -> ";
                            // The probe order matters. The port 23 Mivatix probe runs first, then
                            // the port 4023 probe, then PJLink. The first success stops the chain,
                            // so a device is added at most once from this worker.
                            bool isSuccess = TryMivatixProtocol(vm);
                            if (isSuccess)
                            {
                                procMsg += "AddDeviceToSearchResultCollection -> ";
                                AddDeviceToSearchResultCollection(vm);
                                isSuccess = true;
                            }

                            if (_searchTaskCancelTS.IsCancellationRequested) return;

                            //Try Check Mivatix Device 
                            if (!isSuccess) procMsg += "TryMivatixProtocol2 -> ";
                            if (!isSuccess && TryMivatixIfpProtocol(vm))
                            {
                                procMsg += "AddDeviceToSearchResultCollection -> ";
                                AddDeviceToSearchResultCollection(vm);
                                isSuccess = true;
                            }

                            if (_searchTaskCancelTS.IsCancellationRequested) return;

                            // Only logged; the CGI probe is not run in this chain.
                            if (!isSuccess) procMsg += "TryCGIProtocol -> ";

                            //Try Check PJLink Device
                            if (!isSuccess) procMsg += "TryPJLinkProtocol -> ";
                            if (!isSuccess && TryPJLinkProtocol(vm))
                            {
                                procMsg += "AddDeviceToSearchResultCollection -> ";
                                AddDeviceToSearchResultCollection(vm);
                            }
                        }

                        procMsg += "Finish process.";
                        this.BroadcastMsg(ip, "ProcessSearchIPQueue", procMsg);
                    }
                    else
                    {
                        continue;
                    }

                    // Counted once per dequeued address, whether or not it was reachable or added.
                    Interlocked.Increment(ref _finishedSearchIpCount);
                    UpdateSearchProgress();
                }
            }
        }

        private void AddDeviceToSearchResultCollection(DeviceVM vm)
        {
            // Cleared on every add or replace, so a new entry never starts with a password error
            // flag.
            vm.IsJsonRpcPasswordError = false; //reset state

            // A second hit for an IP already shown replaces it only when the new vm is not
            // PJLink-based. Example: a PJLink broadcast adds an address at row 2, then a worker's
            // port 23 probe matches it, and the new vm takes row 2. A later PJLink hit for that
            // address leaves the row alone.
            if (_searchResultDict.ContainsKey(vm.IpAddress))
            {
                if (vm.IsUsePJLink == false)
                {
                    // The row position is looked up so the replacement appears in the same place
                    // in the list.
                    int index = _searchResultColle.IndexOf(_searchResultDict[vm.IpAddress]); //get search result index

                    // Each result gets its own group choice list from the main view model.
                    vm.SelectGroupColle = GlobalControl.MainViewModel.CreateSelectGroupCollection();

                    // The map list starts with the "no map" placeholder, selected by default,
                    // followed by the dialog's maps. SelectMapDataColle must be set before results
                    // arrive, as the loop enumerates it.
                    vm.SelectMapDataColle = new ObservableCollection<MapDataVM>();
                    vm.SelectMapDataColle.Add(_noMapVM);
                    vm.SelectedMapData = _noMapVM;
                    foreach (MapDataVM mdVM in this.SelectMapDataColle)
                    {
                        vm.SelectMapDataColle.Add(mdVM);
                    }

                    lock (_lockSearchResultColleObj)
                    {
                        // Remove and insert at the same index inside one lock, so the view never
                        // sees the list in between states.
                        SearchResultColle.RemoveAt(index); //remove old search result
                        SearchResultColle.Insert(index, vm); //insert new search result
                        // Attached under the lock so the retry command works as soon as the row is
                        // visible.
                        vm.CommandAction = On_DeviceVM_CommandAction;
                    }
                    // The lookup now points to the new vm, so a later replace finds the row that
                    // is actually shown.
                    _searchResultDict[vm.IpAddress] = vm;
                }
            }
            else
            {
                // TryAdd lets only one of two threads adding the same IP win; the losing vm is
                // dropped and never shown.
                if (_searchResultDict.TryAdd(vm.IpAddress, vm))
                {
                    GroupVM rootGroup = this.RootGroup;
                    vm.SelectGroupColle = GlobalControl.MainViewModel.CreateSelectGroupCollection();

                    vm.SelectMapDataColle = new ObservableCollection<MapDataVM>();
                    vm.SelectMapDataColle.Add(_noMapVM);
                    vm.SelectedMapData = _noMapVM;
                    foreach (MapDataVM mdVM in this.SelectMapDataColle)
                    {
                        vm.SelectMapDataColle.Add(mdVM);
                    }

                    lock (_lockSearchResultColleObj)
                    {
                        SearchResultColle.Add(vm);
                        vm.CommandAction = On_DeviceVM_CommandAction;
                    }
                }
            }
        }

        private void UpdateSearchProgress()
        {
            // Worked example: 3 of 5 ticks done, 50 of 200 addresses finished. 3/5*5 = 3, plus
            // 50/200*95 = 23.75, so the bar reads 26.75. With the total still 0, only the timer
            // share counts, so the bar sits at 5 at most.
            double elapsedPercent = ((double)(_searchTimeProgressElapsed) / (double)(SEARCH_TIMER_PROGRESS_SPAN) * 5); //Timer progress is 5%
            double progressValue = 0;

            this.RaisePropertyChanged("FinishedSearchIpCount");
            this.RaisePropertyChanged("SearchProgressToolTip");

            if (TotalSearchIpCount == 0)
            {
                progressValue = elapsedPercent;
            }
            else
            {
                progressValue = elapsedPercent + ((double)_finishedSearchIpCount / (double)TotalSearchIpCount) * 95; //IP search is 95%
            }

            // The bar only moves forward, so a late call computed from older counts cannot pull it
            // back.
            if (progressValue > SearchProgressValue)
            {
                SearchProgressValue = progressValue; //UI Thread only
            }

            // The search ends only when every queued address is done, the total is non-zero and
            // the timer has finished its five ticks. Otherwise a fast scan would end before
            // broadcast replies had time to arrive.
            if ((_finishedSearchIpCount == TotalSearchIpCount) && (TotalSearchIpCount!=0) && (_searchTimeProgressElapsed == SEARCH_TIMER_PROGRESS_SPAN))
            {
                ShowSearchFinished();
            }
        }

        private void BroadcastMsg(string ip, string method, string msg, bool isBackground = true)
        {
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
        #endregion
    }
}
