/*
 * Main window view model that acts as the dialog host for DialogHelper and wires the settings page
 * and device grid page to dialog flows. Pairing shows a pairing dialog, then a loading dialog that
 * runs a network time check followed by cloud activation. On success, the new connection info,
 * gateway name and account name go into the global user settings, and the user is taken to
 * choosing upload devices. Renaming updates the stored gateway name and queues a rename message. A
 * local grid item's edit command opens the same upload-device dialog.
 */
using System.Windows;
using OMSGateway.Model;
using Mivatix.Utility.View.ViewModel;
using OMSGateway.Model.Azure;
using Mivatix.Utility.Model.Azure;
using Mivatix.Utility.Model;
using Mivatix.Utility.Model.Azure.IoTMessages;
using OMSGateway.View.Component.Element;
using Mivatix.Utility.Model.Utility;
using OMSGateway.Model.Utility;
using OMSGateway.View.Component;
using OMSGateway.View.Component.PageElement;
using System;
using System.Threading.Tasks;
using OMSGateway.Model.Data;
using System.Security.Policy;
using System.Linq;
using Mivatix.Utility.Model.Gateway;
using System.Runtime.CompilerServices;
using Mivatix.Utility.Model.RelayItem;
using Serilog;
using Microsoft.Win32;
using Mivatix.Utility.Model.GAUpload;

#nullable enable
namespace OMSGateway.View.ViewModel
{
    public class MainWindowVM :
        BaseVM, IVMOfDialogHelper
    {
        /// <summary>
        /// Interface member that shows or hides the modal foreground overlay through
        /// IsModalFGVisible.
        /// </summary>
        public void SetFGVisible(bool visible)
        {
            IsModalFGVisible = visible;
        }

        /// <summary>
        /// Private setter: only IsModalFGVisible changes it and raises its notification.
        /// </summary>
        public Visibility FGVisibility { get; private set; } = Visibility.Collapsed;
        public UserSettingsVM _usVM { get; set; }

        internal MainWindowVM(
            ILogger logger,
            MainWindow view,
            AzureInfoVM aiVM,
            UserSettingsVM usVM)
        {
            _logger = logger;
            _view = view;
            _usVM = usVM;
            _TheMainPageSettingVM = new MainPageSettingVM(aiVM, usVM);
            // Button and command events from both pages are routed to the handlers below.
            _TheMainPageSettingVM.OnPairBtnClick += _TheMainPageSettingVM_OnPairBtnClick;
            _TheMainPageSettingVM.OnRenameBtnClick += _TheMainPageSettingVM_OnRenameClick;
            _TheMainPageDeviceGridVM = new MainPageDeviceGridVM();
            _TheMainPageDeviceGridVM.OnLocalItemCommandExecute += On_LocalItemCommandExecute;
        }

        /// <summary>
        /// Write-only: true maps to Visible and false to Collapsed, and the change is announced
        /// under FGVisibility, the name bindings read.
        /// </summary>
        public bool IsModalFGVisible
        {
            set
            {
                FGVisibility = value ? Visibility.Visible : Visibility.Collapsed;
                OnPropertyChange(nameof(FGVisibility));
            }
        }

        private ILogger _logger { get; set; }
        private MainWindow _view { get; set; }
        public Window View { get { return _view; } }

        private MainPageSettingVM _TheMainPageSettingVM { get; set; }
        public MainPageSettingVM TheMainPageSettingVM
        {
            get
            {
                return _TheMainPageSettingVM;
            }
        }

        private void _TheMainPageSettingVM_OnPairBtnClick()
        {
            // The pairing dialog opens with the initial gateway name from UserSettings already
            // filled in.
            var defaultName = UserSettings.GetInitGatewayName();
            PairCloudViewVM pcvVM = new PairCloudViewVM()
            {
                GatewayName = defaultName,
            };

            var pcv = new PairCloudView() { DataContext = pcvVM };

            var result = DialogHelper.ShowDialog(
                this,
                pcv,
                null,
                vm =>
                {
                    // Steps are listed time check first, then activation, each with its own error
                    // action and the same timeout constant. The pair code and gateway name are
                    // read from the pairing view model when this callback runs.
                    var callbackResult = DialogHelper.ShowLoadingDialog<PairLoadingVariables>(
                        _logger,
                        vm,
                        new PairLoadingVariables(pcvVM.PairCode, pcvVM.GatewayName, GlobalInstance.I.TheArgSettings.InitAccountId),
                        steps: new LoadingDialogStep<PairLoadingVariables>[]
                        {
                            new LoadingDialogStep<PairLoadingVariables>(
                                TimeCheck,
                                failedAction: vmh => DialogHelper.ShowOneError(vmh, LangRescTag.lang_MsgPart_ntp_connect_error),
                                timeoutMS: GlobalVariable.AzureActivateLoadingTimeoutMS),                              

                            new LoadingDialogStep<PairLoadingVariables>(
                                AzureActivate,
                                failedAction: vmh => DialogHelper.ShowOneError(vmh, LangRescTag.lang_MsgPart_Azure_activate_error),
                                timeoutMS: GlobalVariable.AzureActivateLoadingTimeoutMS)
                        });
                // Success and failure are both recorded as the PairSuccess analytics event, told
                // apart by the value, before the callback returns the loading dialog's bool.
                GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.PairSuccess, callbackResult ? "Success": "Failed");
                    return callbackResult;
                });

            // After a successful pairing the user is led straight to choosing upload devices for
            // the first local gateway item; with no local item yet, the dialog is not shown.
            var vm = _TheMainPageDeviceGridVM.DeviceWithLocals.OfType<GridItemVM_Local>().Where(o => o.IsLocal).FirstOrDefault();
            if (result == true && vm != null)
            {
                // Owned by the main window so it opens modally over it.
                var dlg = new SelectUploadDeviceDailog(vm) { Owner = _view, IsEdit = false };                
                dlg.ShowDialog();
            }
        }
        private void _TheMainPageSettingVM_OnRenameClick()
        {
            // The confirm callback accepts whatever text reaches it. It stores the name, queues a
            // rename message built from the gateway GUID and new name on the G2C queue, logs an
            // analytics event and returns true.
            DialogHelper.ShowInputDialog(
                    vmdh: this,
                    msgTitle: LangRescHelper.Get(LangRescTag.lang_settings_rename),
                    initInput: GlobalInstance.I.TheUserSettingsVM.GatewayName,
                    onConfirmCheck: (vm, text) =>
                    {
                        _logger.Information("Rename: " + text);
                        GlobalInstance.I.TheUserSettingsVM.GatewayName = text;
                        var renamemsg = IoTMsgResponse_T2_GW99.CreateBasicGW01(
                                GlobalInstance.I.TheRegistryVM.GatewayGuid,
                                text);

                        GlobalInstance.I.Sms.G2C.Enqueue(
                                SessionG2CRelayItem.Factor(
                                renamemsg));
                        GlobalInstance.I.WriteAnalyticsEvent(AnalyticsEvents.RenameGateway, null);
                        return true;
                    });
        }

        private async Task<LoadingDialogSingleResult> TimeCheck(LoadingDialogSingleResult lastResult, IVMOfDialogHelper vm, PairLoadingVariables input)
        {
            // Awaiting a short delay yields before the blocking NTP query, so the caller receives
            // the pending task first.
            await Task.Delay(1);
            DateTime ntpNow;
            try
            {
                // Any exception from the NTP query fails the step after logging and showing the
                // connection error.
                ntpNow = NtpHelper.GetNetworkTime(GlobalInstance.I.TheUserSettingsVM.NtpServer);
            }
            catch(Exception ex)
            {
                SeriLogHelper.StaticLogError(_logger, nameof(TimeCheck), ex);
                DialogHelper.ShowMessageDialog(
                    vm,
                    LangRescTag.lang_Msg_error_title.GetCustomStr(),
                    LangRescTag.lang_MsgPart_ntp_connect_error.GetCustomStr());
                return new LoadingDialogSingleResult(false);
            }                                    
            var nowUtc = DateTime.UtcNow;
            // Duration makes the gap absolute, so a clock that is ahead or behind counts the same.
            // NTP 12:00:30 against local 12:01:15 gives 45 s and passes, while a gap of 60 s or
            // more fails.
            var diff = (ntpNow - nowUtc).Duration();
            _logger.Information($"TimeCheck: {ntpNow}, {nowUtc}, {diff}");
            if (diff < TimeSpan.FromSeconds(60))
            {
                return new LoadingDialogSingleResult(true);
            }    
            else
            {
                _logger.Error("Time diff bigger than 60 seconds");
                DialogHelper.ShowOneError(vm, LangRescTag.lang_MsgPart_time_diff_error);
                return new LoadingDialogSingleResult(false);
            }
        }

        private async Task<LoadingDialogSingleResult> AzureActivate(LoadingDialogSingleResult lastResult, IVMOfDialogHelper vm, PairLoadingVariables input)
        {
            string pairCode = input.PairCode;
            string gatewayName = input.GatewayName;
            string initAccId = input.InitAccountId;
            // The pair code must decrypt into the key used for activation; otherwise the step
            // fails before the activation call is made.
            if (!AzureClientHelper.TryDecryptKey(_logger, pairCode, out var decryptedKey))
            {
                DialogHelper.ShowOneError(vm, LangRescTag.lang_MsgPart_Azure_decrypt_error);
                return new LoadingDialogSingleResult(false);
            }

            // Activation sends the configured URL, the registry's gateway GUID, the chosen name,
            // the decrypted key and the initial account id.
            var activateRet = await AzureClientHelper.Activate(
                _usVM.AzureActivateUrl,
                GlobalInstance.I.TheRegistryVM.GatewayGuid,
                gatewayName,
                decryptedKey,
                initAccId);
            if (activateRet.IsSuccess)
            {

                var ret = activateRet;
                // On success, the registration id, key and scope id are taken as present through
                // null-forgiving and saved as the new DPS connection info. The gateway name and
                // account name are saved too, and the immediate-creation flag is set.
                var newCI = new AzureClientDpsConnectionInfo()
                {
                    RegistrationId = ret.RegistrationId!,
                    PrimaryKey = ret.PrimaryKey!,
                    ScopeId = ret.ScopeId!
                };

                GlobalInstance.I.TheUserSettingsVM.SetDpsCI(newCI);
                GlobalInstance.I.TheUserSettingsVM.GatewayName = gatewayName;
                GlobalInstance.I.TheUserSettingsVM.OmscAccountName = ret.OmscAccountName;
                GlobalInstance.I.TheAzureInfoVM.IsCreateAzureImmediately = true;
                return new LoadingDialogSingleResult(true);
            }

            // Failure codes are checked in order: any 401 response wins over a 503, and anything
            // else gets the general activation error. Codes are compared as strings.
            if (activateRet.FailedResponses.Any(o => o.StatusCode == "401"))
            {
                _logger.Error("Activate error 401: " + string.Join(" | ", activateRet.FailedResponses.Select(o => o.ToString())));
                DialogHelper.ShowOneError(vm, LangRescTag.lang_MsgPart_Azure_activate_paired_error);
                return new LoadingDialogSingleResult(false);
            }

            if (activateRet.FailedResponses.Any(o => o.StatusCode == "503"))
            {
                _logger.Error("Activate error 503: " + string.Join(" | ", activateRet.FailedResponses.Select(o => o.ToString())));
                // A 503 uses a titled message dialog with the account error text, unlike the
                // single-error dialogs of the other branches.
                DialogHelper.ShowMessageDialog(
                    vm,
                    LangRescTag.lang_Msg_error_title.GetCustomStr(),
                    LangRescTag.lang_MsgPart_Azure_activate_account_error.GetCustomStr());
                return new LoadingDialogSingleResult(false);
            }
            _logger.Error("Activate error: " + string.Join(" | ", activateRet.FailedResponses.Select(o => o.ToString())));
            DialogHelper.ShowOneError(vm, LangRescTag.lang_MsgPart_Azure_activate_error);
            return new LoadingDialogSingleResult(false);
        }

        private MainPageDeviceGridVM _TheMainPageDeviceGridVM { get; set; }
        public MainPageDeviceGridVM TheMainPageDeviceGridVM
        {
            get { return _TheMainPageDeviceGridVM; }
            set
            {
                _TheMainPageDeviceGridVM = value;
                OnPropertyChange(nameof(TheMainPageDeviceGridVM));
            }
        }

        /// <summary>
        /// Only the upload-device edit command is handled; other keys and a null sender are
        /// ignored.
        /// </summary>
        private void On_LocalItemCommandExecute(string cmdKey, GridItemVM_Local sender)
        {
            if (sender == null)
            {
                return;
            }

            if (cmdKey == nameof(sender.CmdEditUploadDevice))
            {
                ShowSelectUploadDeviceDialog(sender);
            }
        }

        private void ShowSelectUploadDeviceDialog(GridItemVM_Local local)
        {
            var dlg = new SelectUploadDeviceDailog(local)
            {
                Owner = View,
            };

            // Blocks until the dialog closes; its result is not used.
            dlg.ShowDialog();
            return;
        }
    }

    /// <summary>
    /// Carries the pairing inputs through every loading step; a primary constructor fills the three
    /// properties.
    /// </summary>
    internal class PairLoadingVariables(
        string pairCode,
        string gatewayName,
        string initAccountId)
    {
        internal string PairCode { get; set; } = pairCode;
        internal string GatewayName { get; set; } = gatewayName;
        internal string InitAccountId { get; set; } = initAccountId;
    }
}
