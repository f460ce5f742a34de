/*
 * Backs a dialog for choosing which child devices of one local item get uploaded, limited by a
 * device count from that item's license. The constructor reads the plan text and the limit.
 * LoadOmscDeviceList fetches the OMSC device count and list on a worker thread. LoadAllDeviceItem
 * copies the children into DeviceList, moves paired devices last and pages them into DeviceColle.
 * Each selection change updates _selectedDeviceSet, the select-all tri-state and whether the new
 * uploads fit AllowedToPairCount, which enables Apply. Apply writes each checkbox into GLdsVM.Val.
 */
using Newtonsoft.Json;
using OMSGateway.Model;
using OMSGateway.Model.OMSC;
using Mivatix.Utility.Model.OAM;
using Mivatix.Utility.View.ViewModel;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace OMSGateway.View.ViewModel
{
    public class SelectUploadDeviceVM : BaseVM
    {
        public readonly int DefaultPerPageDeviceCount = 10;

        private GridItemVM_Local _localVM;
        private ILogger _logger;

        private string _subscriptionText;
        private int _uploadDeviceCountMaxValue;
        private Visibility _maxDeviceCountMessageVisibility;
        private int _currentPageIndex;
        private int _totalPageCount;
        private int _perPageDeviceCount;
        private bool _isApplyEnabled;
        private bool? _isSelectAll;
        /// <summary>
        /// A set, so adding an already selected device again has no effect. It spans all pages,
        /// unlike DeviceColle, which holds only the current page.
        /// </summary>
        private HashSet<GridItemVM_Device> _selectedDeviceSet;

        private OmscDeviceLookup _omscLookup;
        /// <summary>
        /// Stays -1 until OMSC reports a company device count; AllowedToPairCount treats a negative
        /// value as no response.
        /// </summary>
        private int _omscDeviceCount;

        /// <summary>
        /// Init runs here, so the license text and limit are in place before the caller loads any
        /// device list.
        /// </summary>
        public SelectUploadDeviceVM(GridItemVM_Local localVM)
        {
            _localVM = localVM;
            Init();
        }

        public string SubscriptionText
        {
            get { return _subscriptionText; }
            set
            {
                if (_subscriptionText != value)
                {
                    _subscriptionText = value;
                    OnPropertyChange(nameof(SubscriptionText));
                }
            }
        }

        public int UploadDeviceCountMaxValue
        {
            get { return _uploadDeviceCountMaxValue; }
            set
            {
                if (_uploadDeviceCountMaxValue != value)
                {
                    _uploadDeviceCountMaxValue = value;
                    OnPropertyChange(nameof(UploadDeviceCountMaxValue));
                }
            }
        }

        // Uses the OMSC device count when OMSC responded, otherwise falls back to the number of
        // loaded OMSC devices.
        public int AllowedToPairCount
        {
            // Example: a limit of 50 with 48 devices reported gives 2. A report of 60 gives 0
            // rather than a negative count.
            get
            {
                int usedcount = _omscDeviceCount >= 0 ? _omscDeviceCount :
                    (OmscDeviceList == null ? 0 : OmscDeviceList.Count);
                int allowedtopaircount = UploadDeviceCountMaxValue - usedcount;
                return allowedtopaircount <= 0 ? 0 : allowedtopaircount;
            }
        }

        public Visibility MaxDeviceCountMessageVisibility
        {
            get { return _maxDeviceCountMessageVisibility; }
            set
            {
                if (_maxDeviceCountMessageVisibility != value)
                {
                    _maxDeviceCountMessageVisibility = value;
                    OnPropertyChange(nameof(MaxDeviceCountMessageVisibility));
                }
            }
        }

        public bool? IsSelectAll
        {
            get { return _isSelectAll; }
            // The comparison uses the incoming value, but a null is stored as false, so setting
            // null unchecks the page. Only devices on the current page are changed, and then the
            // license check runs.
            set
            {
                if (_isSelectAll != value)
                {
                    _isSelectAll = value == null ? false : value;
                    SetIsChecked(_isSelectAll, true);
                    VerifyLicenseCount();
                }
            }
        }

        public int CurrentPageIndex
        {
            get { return _currentPageIndex; }
            // Zero-based. The page is rebuilt before the change notice, and there is no range
            // check here: an index past the last page leaves DeviceColle empty.
            set
            {
                if (_currentPageIndex != value)
                {
                    _currentPageIndex = value;
                    ChangeDevicePage();
                    OnPropertyChange(nameof(CurrentPageIndex));
                }
            }
        }

        public int TotalPageCount
        {
            get { return _totalPageCount; }
            // Setting a new count also rebuilds the current page from DeviceList.
            set
            {
                if (_totalPageCount != value)
                {
                    _totalPageCount = value;
                    ChangeDevicePage();
                    OnPropertyChange(nameof(TotalPageCount));
                }
            }
        }

        public int PerPageDeviceCount
        {
            get { return _perPageDeviceCount; }
            // Setting it does not rebuild the page; LoadTotalPageCount and ChangeDevicePage read
            // it when they next run. It must be above zero, because LoadTotalPageCount divides by
            // it.
            set
            {
                if (_perPageDeviceCount != value)
                {
                    _perPageDeviceCount = value;
                    OnPropertyChange(nameof(PerPageDeviceCount));
                }
            }
        }

        public bool IsApplyEnabled
        {
            get { return _isApplyEnabled; }
            set
            {
                if (_isApplyEnabled != value)
                {
                    _isApplyEnabled = value;
                    OnPropertyChange(nameof(IsApplyEnabled));
                }
            }
        }

        /// <summary>
        /// Every device loaded for the dialog, in display order with paired devices last;
        /// DeviceColle is filled from it one page at a time.
        /// </summary>
        public List<GridItemVM_Device> DeviceList { get; set; }
        public List<DeviceQueryData> OmscDeviceList { get; set; }
        public ObservableCollection<GridItemVM_Device> DeviceColle { get; set; }
        public ObservableCollection<int> PageNumberColle { get; set; }

        private RelayExeCommand _cmdApply;
        public RelayExeCommand CmdApply
        {
            get
            {
                // Only forwards the key "CmdApply" to CommandAction; Apply is not called from
                // here.
                return _cmdApply ?? (_cmdApply = new RelayExeCommand(delegate (object x)
                {
                    ExecuteCommand(nameof(CmdApply));
                }));
            }
        }

        public Action<string, SelectUploadDeviceVM> CommandAction { get; set; }

        private void ExecuteCommand(string cmdKey)
        {
            if (CommandAction != null)
            {
                CommandAction(cmdKey, this);
            }
        }

        // OMSC is network bound. Call once asynchronously after constructing the dialog.
        public Task LoadOmscDeviceList()
        {
            // Runs on a thread-pool thread and raises no change notice. AllowedToPairCount,
            // VerifyLicenseCount and SetStateWithOmscDevice read the count and lookup it stores
            // later. Each early return leaves those OMSC values untouched.
            return Task.Run(delegate ()
            {
                var localitem = _localVM;
                if (localitem == null)
                {
                    _logger.Warning("No local item, skip loading OMSC device list.");
                    return;
                }
                var localinfovm = GlobalInstance.I.Lim.LocalIPToInfoArr
                    .FirstOrDefault(x => x.Key == localitem.IP).Value;
                if (localinfovm == null)
                {
                    _logger.Warning("OMSL '" + localitem.IP + "' is not connected, skip loading OMSC device list.");
                    return;
                }
                string omsctoken = localinfovm.OmscToken;
                if (string.IsNullOrEmpty(omsctoken))
                {
                    _logger.Warning("OMSL '" + localitem.IP + "' has no OMSC token yet, skip loading OMSC device list.");
                    return;
                }
                HttpStatusCode? rejectedcode = LoadFromOmsc(omsctoken);
                // Any result other than 401 ends here, including success and a null code when no
                // response came back.
                if (rejectedcode != HttpStatusCode.Unauthorized)
                {
                    return;
                }
                // 401: the token has expired. Ask OMSL for a fresh one and retry once.
                _logger.Warning("OMSC rejected the token, ask OMSL to re-login and retry once.");
                localinfovm.MarkOmscTokenRejected();
                // Blocks this worker thread for up to 12 seconds (24 polls of 500 ms) while
                // waiting for the token to change.
                string newomsctoken = WaitForNewOmscToken(localinfovm, omsctoken);
                if (newomsctoken == null)
                {
                    _logger.Warning("No new OMSC token arrived in time, give up the retry.");
                    return;
                }
                _logger.Information("New OMSC token arrived, retry loading the OMSC device list.");
                // The status of this second call is ignored, so a second 401 is not retried.
                LoadFromOmsc(newomsctoken);
            });
        }

        public void LoadAllDeviceItem()
        {
            // Each child is appended to DeviceList and subscribed to its checked-change event. Its
            // starting check comes from GLdsVM.Val, or is false when it has no GLdsVM.
            foreach (var item in _localVM.GetChildren())
            {
                if (item == null) continue;
                if (item != null && item.GLdsVM != null)
                {
                    // Null items were skipped above, so item is never null here.
                    item.IsSelectUploadChecked = item.GLdsVM.Val;
                }
                else
                {
                    item.IsSelectUploadChecked = false;
                }
                item.IsSelectUploadEnabled = true;
                item.IsSelectUploadWriteable = true;
                item.IsSelectUploadCheckedChanged += On_GridItem_Device_SelectChanged;
                DeviceList.Add(item);
                // The starting check was set before the handler was attached, so pre-checked
                // devices must be added to the set here by hand.
                if (item.IsSelectUploadChecked) // default state
                {
                    _selectedDeviceSet.Add(item);
                }
            }
            // Paired devices are moved before the pages are counted and built, so the first page
            // already shows the final order. ChangeDevicePage is called again at the end because
            // the TotalPageCount setter rebuilds the page only when the count changes.
            OnPropertyChange(nameof(AllowedToPairCount));
            SetStateWithOmscDevice();
            LoadTotalPageCount();
            VerifyLicenseCount();
            ChangeDevicePage();
        }

        /// <summary>
        /// Example: 5 selected devices, 2 of which already exist on OMSC, count as 3. With
        /// AllowedToPairCount at 2 the warning shows and Apply is disabled; at 3 the check passes.
        /// </summary>
        public void VerifyLicenseCount()
        {
            // Devices that already exist on OMSC are not counted against the allowed count.
            int onlyUploadCount = 0;
            foreach (var item in _selectedDeviceSet)
            {
                onlyUploadCount++;
                if (item != null && _omscLookup.Exists(item.SerialNumber))
                {
                    onlyUploadCount--;
                }
            }
            if (onlyUploadCount > AllowedToPairCount)
            {
                MaxDeviceCountMessageVisibility = Visibility.Visible;
                IsApplyEnabled = false;
            }
            else
            {
                MaxDeviceCountMessageVisibility = Visibility.Collapsed;
                IsApplyEnabled = true;
            }
        }

        public void SetIsChecked(bool? value, bool updateChildren)
        {
            // Writes the field directly and bypasses the IsSelectAll setter, so VerifySelectState
            // can show a mixed null state without pushing it onto the devices. With
            // updateChildren, a true or false value goes to the enabled, writable devices on the
            // current page only, and _selectedDeviceSet is updated in step with each device. The
            // change notice is raised every time.
            _isSelectAll = value;
            if (updateChildren && _isSelectAll != null && DeviceColle.Count > 0)
            {
                foreach (var item in DeviceColle)
                {
                    if (item.IsSelectUploadEnabled == true && item.IsSelectUploadWriteable == true)
                    {
                        item.SetIsSelectUploadChecked((bool)_isSelectAll, false);
                        if ((bool)_isSelectAll)
                        {
                            _selectedDeviceSet.Add(item);
                        }
                        else
                        {
                            _selectedDeviceSet.Remove(item);
                        }
                    }
                }
            }
            OnPropertyChange(nameof(IsSelectAll));
        }

        public void Apply()
        {
            // Only devices with a GLdsVM are written; the checked state of the others is dropped.
            foreach (var item in DeviceList)
            {
                if (item is GridItemVM_Device && item.GLdsVM != null)
                {
                    item.GLdsVM.Val = item.IsSelectUploadChecked;
                }
            }
            // The setting is turned on first because EditUploadDeviceVisibility reports Collapsed
            // while it is false. UserSettingsVM saves the settings file when this value changes.
            GlobalInstance.I.TheUserSettingsVM.IsSelectUploadSetup = true;
            _localVM.EditUploadDeviceVisibility = Visibility.Visible;
        }

        private void Init()
        {
            _logger = GlobalInstance.I.CreateLogger(nameof(SelectUploadDeviceVM));
            // Fields are assigned directly, so no change notices fire during construction.
            _subscriptionText = string.Empty;
            _uploadDeviceCountMaxValue = 0;
            _maxDeviceCountMessageVisibility = Visibility.Collapsed;
            _perPageDeviceCount = DefaultPerPageDeviceCount;
            _currentPageIndex = 0;
            _totalPageCount = 0;
            _isApplyEnabled = true;
            _omscLookup = OmscDeviceLookup.Empty;
            _omscDeviceCount = -1;
            _selectedDeviceSet = new HashSet<GridItemVM_Device>();
            DeviceList = new List<GridItemVM_Device>();
            OmscDeviceList = new List<DeviceQueryData>();
            DeviceColle = new ObservableCollection<GridItemVM_Device>();
            PageNumberColle = new ObservableCollection<int>();
            // Without a local item or a readable license the limit stays 0, so AllowedToPairCount
            // is 0 and any new upload disables Apply.
            if (_localVM == null) return;
            var licenseinfo = LoadLicenseInfo();
            if (licenseinfo == null) return;
            SubscriptionText = licenseinfo.data.planDesc;
            UploadDeviceCountMaxValue = licenseinfo.data.deviceLimit;
            // DeviceColle is still empty at this point, so this sets the select-all state to
            // false.
            VerifySelectState();
        }

        // Returns the HTTP status code of the OMSC device list response, or null when the device call
        // did not return a response. A 401 tells the caller that the token is expired.
        private HttpStatusCode? LoadFromOmsc(string omsctoken)
        {
            var omsc = new OmscCtrl { OmscToken = omsctoken };
            var companyoverview = omsc.GetCompanyOverviewData().ResponseData as CompanyOverviewInfo;
            // The company device count is taken only when that call returns success data. A failed
            // device list call keeps the previous OmscDeviceList and lookup.
            if (companyoverview != null && companyoverview.SuccessData != null)
            {
                _omscDeviceCount = companyoverview.SuccessData.Devices;
            }
            var allDevice = omsc.GetAllDeviceData(0);
            var alldevicedata = allDevice.ResponseData as DeviceAllQueryData;
            if (alldevicedata == null || alldevicedata.data == null)
            {
                _logger.Warning("Get OMSC device list failed, the paired state is not available.");
                return allDevice.HttpResponseMsg?.StatusCode;
            }
            OmscDeviceList = alldevicedata.data;
            _omscLookup = OmscDeviceLookup.Build(alldevicedata.data);
            return allDevice.HttpResponseMsg?.StatusCode;
        }

        private static string WaitForNewOmscToken(OMSGateway.Model.Session.LocalInfoVM localvm, string rejectedtoken)
        {
            // Polls instead of waiting on a signal. It returns the first non-empty token that
            // differs from the rejected one, or null after 24 × 500 ms = 12 s.
            const int retrycount = 24;
            const int interval = 500;
            for (int i = 0; i < retrycount; i++)
            {
                System.Threading.Thread.Sleep(interval);
                string omsctoken = localvm.OmscToken;
                if (!string.IsNullOrEmpty(omsctoken) && omsctoken != rejectedtoken)
                {
                    return omsctoken;
                }
            }
            return null;
        }

        private LicenseInfo LoadLicenseInfo()
        {
            var localinfovm = GlobalInstance.I.Lim.LocalIPToInfoArr
                .FirstOrDefault(x => x.Key == _localVM.IP).Value;
            LicenseInfo licenseinfo = null;
            try
            {
                // Any exception yields null, including a parse error or the null entry read when
                // no item matches the IP.
                licenseinfo = JsonConvert.DeserializeObject<LicenseInfo>(localinfovm.LicenseRawJson);
            }
            catch (Exception) { }
            return licenseinfo;
        }

        private int LoadTotalPageCount()
        {
            int totalpagecount = 0;
            // Rounds up, with a minimum of one page. Example with 10 per page: 23 devices give 23
            // % 10 = 3 > 0, so 2 + 1 = 3 pages; 20 devices give 2; 0 devices give 0, raised to 1.
            if (DeviceList.Count % PerPageDeviceCount > 0)
            {
                totalpagecount = DeviceList.Count / PerPageDeviceCount + 1;
            }
            else
            {
                totalpagecount = DeviceList.Count / PerPageDeviceCount;
                totalpagecount = totalpagecount == 0 ? 1 : totalpagecount;
            }
            TotalPageCount = totalpagecount;
            // PageNumberColle
            PageNumberColle.Clear();
            for (int i = 0; i < totalpagecount; i++)
            {
                PageNumberColle.Add(i + 1);
            }
            return totalpagecount;
        }

        private void ChangeDevicePage()
        {
            DeviceColle.Clear();
            // Example: page index 2 with 10 per page covers indices 20 to 29, and only those below
            // DeviceList.Count are added.
            int beginindex = CurrentPageIndex * PerPageDeviceCount;
            int lastindex = beginindex + PerPageDeviceCount - 1;
            for (int i = beginindex; i <= lastindex; i++)
            {
                if (i < DeviceList.Count)
                {
                    DeviceColle.Add(DeviceList.ElementAt(i));
                }
            }
            // Refreshes select-all so it matches the page just shown.
            VerifySelectState();
        }

        private void SetStateWithOmscDevice()
        {
            // Match by serial number against the OMSC list and move paired devices to the end.
            var pairedlist = new List<GridItemVM_Device>();
            foreach (var item in DeviceList)
            {
                if (item == null) continue;
                item.IsPairedOnOmsc = _omscLookup.IsBound(item.SerialNumber);
                if (item.IsPairedOnOmsc == true)
                {
                    pairedlist.Add(item);
                }
            }
            // Unpaired devices keep their order, and paired devices follow in their original
            // order. DeviceList becomes a new list object.
            DeviceList = DeviceList.Except(pairedlist).ToList();
            DeviceList.AddRange(pairedlist);
        }

        private void VerifySelectState()
        {
            bool? state;
            // Gives true when every device on the page is checked, false when none is or the page
            // is empty, and null for a mix. Passing false for updateChildren leaves the devices
            // unchanged.
            if (DeviceColle.Count == 0)
            {
                state = false;
            }
            else
            {
                var selectedlist = new List<GridItemVM_Device>();
                foreach (var item in DeviceColle)
                {
                    if (item.IsSelectUploadChecked == true)
                    {
                        selectedlist.Add(item);
                    }
                }
                if (selectedlist.Count == DeviceColle.Count)
                {
                    state = true;
                }
                else if (selectedlist.Count == 0)
                {
                    state = false;
                }
                else
                {
                    state = null;
                }
            }
            SetIsChecked(state, false);
        }

        // Event Handler
        private void On_GridItem_Device_SelectChanged(GridItemVM_Device sender, bool changedState)
        {
            // The set is updated before both checks so the license count sees this change.
            if (sender == null) return;
            if (changedState == true)
            {
                _selectedDeviceSet.Add(sender);
            }
            else
            {
                _selectedDeviceSet.Remove(sender);
            }
            VerifySelectState();
            VerifyLicenseCount();
        }
    }
}
