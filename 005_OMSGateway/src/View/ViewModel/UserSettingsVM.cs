/*
 * Wraps a UserSettings object for binding. Each setter writes the model, saves the whole settings
 * file under one static lock, logs and raises a change notice, and several setters also write an
 * analytics event. The class also picks the display culture and stores or clears the Azure DPS
 * connection info. From those values it derives the pairing visibility, the activation URL and the
 * region-dependent endpoints.
 */
using OMSGateway.Model;
using OMSGateway.Model.Azure;
using OMSGateway.Model.Data;
using Mivatix.Utility.Model.GAUpload;
using Mivatix.Utility.View.ViewModel;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;

namespace OMSGateway.View.ViewModel
{
    public class UserSettingsVM : BaseVM
    {
        private UserSettings Setting { get; set; }
        private readonly ILogger _logger;

        public UserSettingsVM(UserSettings setting, ILogger logger)
        {
            _logger = logger;
            Setting = setting;
            _IsMaintenanceModeBtnEnabled = true;
            _AzureActivate = GlobalVariable.Url_AzureActivate;
        }

        /// <summary>
        /// Shared by all instances. Debug_AddInterval inserts 1 at the front of this same list,
        /// giving 1, 2, 5, 10 after one call.
        /// </summary>
        public static readonly List<int> IntervalVals = new List<int>() { 2, 5, 10 };

        /// <summary>
        /// Static, so saves from any instance or thread are serialized against the same settings
        /// file.
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        /// Calls to this method stay in only when the DEBUG symbol is defined; otherwise the
        /// compiler drops them.
        /// </summary>
        [Conditional("DEBUG")]
        private static void Debug_AddInterval()
        {
            IntervalVals.Insert(0, 1);
        }

        /// <summary>
        /// Replaces the default activation URL from the constructor with the test one; calls to it
        /// are kept only when DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void Debug_SetAzureActivateToTest()
        {
            _AzureActivate = GlobalVariable.Url_AzureActivateTest;
        }

        /// <summary>
        /// Kept only in builds that define QA; it replaces the activation URL set by the
        /// constructor.
        /// </summary>
        [Conditional("QA")]
        private void QA_SetAzureActivateToTest()
        {
            _AzureActivate = GlobalVariable.Url_AzureActivateQA;
        }

        private void Save()
        {
            lock (_locker)
            {
                GlobalInstance.I.Dfh.Save(GlobalVariable.UserSettingsFileName, Setting);
            }
        }

        public int UpdateInterval
        {
            get { return Setting.UpdateInterval; }
            // There is no equality check, so every assignment saves the file, logs and sends an
            // analytics event, even for the same value.
            set
            {
                _logger.Information("UserSettings Switch UpdateInterval start");
                Setting.UpdateInterval = value;
                _logger.Information(String.Format("UserSettings Switch UpdateInterval: {0}", value));
                Save();
                _logger.Information("UserSettings Switch UpdateInterval done");
                OnPropertyChange(nameof(UpdateInterval));

                GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.Switch_UpdateInterval, value.ToString());
            }
        }

        private bool _IsMaintenanceModeBtnEnabled { get; set; }
        public bool IsMaintenanceMode
        {
            get { return Setting.IsMaintenanceMode; }
            set
            {
                _logger.Information("UserSettings Switch IsMaintenanceMode start");
                Setting.IsMaintenanceMode = value;
                _logger.Information(String.Format("UserSettings Switch IsMaintenanceMode: {0}", value));
                Save();
                _logger.Information("UserSettings Switch IsMaintenanceMode done");
                OnPropertyChange(nameof(IsMaintenanceMode));

                // It won't change MaintenanceModeBtn Content during init (switch current state to toggle state), use Enabled instead
                IsMaintenanceModeBtnEnabled = false;
                // The button is re-enabled after 1 s on a thread-pool thread through its setter,
                // which raises its change notice from that thread.
                Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    IsMaintenanceModeBtnEnabled = true;
                });
                GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.Switch_MaintenanceMode, value.ToString());
            }
        }
        public bool IsMaintenanceModeBtnEnabled
        {
            get { return _IsMaintenanceModeBtnEnabled; }
            set
            {
                _IsMaintenanceModeBtnEnabled = value;
                OnPropertyChange(nameof(IsMaintenanceModeBtnEnabled));
            }
        }

        /// <summary>
        /// Unlike the other setters, this one saves only on a real change and writes no log or
        /// analytics event. GridItemVM_Local reads it to hide its edit button.
        /// </summary>
        public bool IsSelectUploadSetup
        {
            get { return Setting.IsSelectUploadSetup; }
            set
            {
                if (Setting.IsSelectUploadSetup != value)
                {
                    Setting.IsSelectUploadSetup = value;
                    OnPropertyChange(nameof(IsSelectUploadSetup));
                    Save();
                }
            }
        }

        public string CultureTag
        {
            get { return Setting.CultureTag; }
            set
            {
                _logger.Information("UserSettings Switch CultureTag start");
                Setting.CultureTag = value;
                _logger.Information("UserSettings Switch CultureTag: " + value);
                Save();
                _logger.Information("UserSettings Switch CultureTag done");
                OnPropertyChange(nameof(CultureTag));

                GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.Switch_LanguageTag, value.ToString());
            }
        }

        private CultureInfo _CurrentCulture = null;
        public CultureInfo CurrentCulture
        {
            get
            {
                // Read once and cached, so later changes to the system culture are not picked up;
                // SetCurrentCulture is the only other place that replaces it.
                if (_CurrentCulture == null)
                {
                    // For handling such case: It could possibly go wrong if Windows managed languages have something unsupport by Gateway
                    try
                    {
                        _CurrentCulture = CultureInfo.CurrentCulture;
                    }
                    catch (Exception e)
                    {
                        _logger.Warning(e.Message);
                        _CurrentCulture = new CultureInfo("en-US");
                    }
                }
                return _CurrentCulture;
            }
        }
        public String CurrentCultureName => CurrentCulture.Name;

        /// <summary>
        /// Takes the first non-empty tag that the culture helper supports, in list order. If none
        /// qualifies, the culture stays as it was. The choice is not saved to the settings file.
        /// </summary>
        public void SetCurrentCulture(List<string> langTags)
        {
            _logger.Information("UserSettings Switch lang start");
            foreach (string langTagValue in langTags)
            {
                if (!string.IsNullOrEmpty(langTagValue) && GlobalInstance.I.CultHelper.IsSupported(langTagValue))
                {
                    _CurrentCulture = new CultureInfo(langTagValue);
                    OnPropertyChange(nameof(CurrentCulture));

                    _logger.Information("UserSettings Switch lang: " + langTagValue);
                    GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.Switch_Language, langTagValue);
                    break;
                }
            }
            _logger.Information("UserSettings Switch lang done");
        }

        public string GatewayName
        {
            get { return Setting.GatewayName; }
            set
            {
                _logger.Information("UserSettings Switch GatewayName start");
                Setting.GatewayName = value;
                _logger.Information("UserSettings Switch GatewayName: " + value);
                Save();
                _logger.Information("UserSettings Switch GatewayName done");
                OnPropertyChange(nameof(GatewayName));
            }
        }

        public string OmscAccountName
        {
            get { return Setting.Azure.OmscAccountName; }
            set
            {
                _logger.Information("UserSettings Switch OmscAccountName start");
                Setting.Azure.OmscAccountName = value;
                _logger.Information("UserSettings Switch OmscAccountName: " + value);
                Save();
                _logger.Information("UserSettings Switch OmscAccountName done");
                OnPropertyChange(nameof(OmscAccountName));
            }
        }

        /// <summary>
        /// Null means not yet computed. PairIsShown fills it on first read, and SetDpsCI and
        /// ClearDpsCI reset it so the next read checks the stored info again.
        /// </summary>
        private bool? IsPairShown { get; set; }

        public Visibility PairIsShown
        {
            get
            {
                // Check DPS CI only for paring state
                if (IsPairShown == null) IsPairShown = !Setting.Azure.TryGetDpsCI(out AzureClientDpsConnectionInfo _);
                // Visible when no DPS connection info is stored, collapsed once one is.
                return IsPairShown == false ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public String AzureActivateUrl => _AzureActivate;
        /// <summary>
        /// The constructor sets the default activation URL, and the Conditional methods may replace
        /// it.
        /// </summary>
        public string _AzureActivate { get; set; }

        /// <summary>
        /// Only an exact "zh-CN" culture name selects the CN endpoint; every other culture gets the
        /// global one.
        /// </summary>
        public string AzureDpsEndpoint => (CurrentCultureName == "zh-CN") ?
            GlobalVariable.Url_AzureDpsGlobalCN :
            GlobalVariable.Url_AzureDpsGlobal;

        /// <summary>
        /// Chosen by the same exact "zh-CN" check as AzureDpsEndpoint.
        /// </summary>
        public string NtpServer => (CurrentCultureName == "zh-CN") ?
            GlobalVariable.Url_NtpServerCN :
            GlobalVariable.Url_NtpServer;

        /// <summary>
        /// The inverse of PairIsShown, so exactly one of the two is visible.
        /// </summary>
        public Visibility PairInfoIsShown => (PairIsShown == Visibility.Collapsed) ? Visibility.Visible : Visibility.Collapsed;

        public bool TryGetDpsCI(out AzureClientDpsConnectionInfo val)
        {
            return Setting.Azure.TryGetDpsCI(out val);
        }

        public void SetDpsCI(AzureClientDpsConnectionInfo value)
        {
            _logger.Information("UserSettings Switch SetDpsCI start");
            Setting.Azure.SetDpsCI(value);
            // Logs only whether the value is null, never the connection info itself.
            _logger.Information(String.Format("UserSettings Switch SetDpsCI is null: {0}", value == null));
            Save();
            _logger.Information("UserSettings Switch SetDpsCI done");
            // The cache is cleared before the notices, so bound views recompute PairIsShown from
            // the newly stored info.
            IsPairShown = null;
            OnPropertyChange(nameof(PairIsShown));
            OnPropertyChange(nameof(PairInfoIsShown));
        }

        public void ClearDpsCI()
        {
            _logger.Information("UserSettings Switch ClearDpsCI start");
            Setting.Azure.ClearDpsCI();
            _logger.Information("UserSettings Switch ClearDpsCI");
            Save();
            _logger.Information("UserSettings Switch ClearDpsCI done");
            IsPairShown = null;
            OnPropertyChange(nameof(PairInfoIsShown));
            OnPropertyChange(nameof(PairIsShown));
        }
    }
}
