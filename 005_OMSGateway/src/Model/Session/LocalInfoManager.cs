/*
 * Keeps one LocalInfoVM per local IP and forwards to it the exchange packs, result lists, license
 * data, status and exchange times received for that IP. Each entry is created on first access and
 * its OnUpdate event is wired to push the IP's status and exchange info to the main device grid.
 * Every public call therefore creates the IP's entry if it does not exist yet. Setting a status of
 * Offline also clears the entry's pack and results and invalidates its license.
 */
using OMSGateway.View.Component.PageElement;
using OMSGateway.View.ViewModel;
using Mivatix.GRPC;
using Mivatix.Utility.Model.Gateway;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace OMSGateway.Model.Session
{
    class LocalInfoManager
    {
        ILogger _logger { get; set; }

        MainPageDeviceGridVM _DeviceGridVM { get; set; }

        ConcurrentDictionary<string, LocalInfoVM> LocalIPToInfo { get; set; }

        LocalDeviceSettingVM _LdsVM { get; set; }

        public System.Collections.Generic.KeyValuePair<string, LocalInfoVM>[] LocalIPToInfoArr
        {
            get
            {
                return LocalIPToInfo.ToArray();
            }
        }

        internal LocalInfoManager(ILogger logger, LocalDeviceSettingVM ldsVM)
        {
            _logger = logger;
            _LdsVM = ldsVM;

            LocalIPToInfo = new ConcurrentDictionary<string, LocalInfoVM>();
        }

        LocalInfoVM GetLocalInfo(string localIP)
        {
            Func<LocalInfoVM> funcAdd = () =>
            {
                LocalInfoVM res = new LocalInfoVM(_logger.ForContext("Tag", "G2LMsgManager " + localIP), localIP);
                res.OnUpdate += Res_OnUpdate;

                return res;
            };

            // Returns the stored entry for an existing IP, otherwise stores and returns the new
            // one.
            return LocalIPToInfo.GetOrAdd(localIP, funcAdd());
        }

        private void Res_OnUpdate(string localIP, GatewayDeviceStatusType status, System.Collections.Generic.List<StgExchange_Info> exchangeInfos)
        {
            // Does nothing until SetMainWindowVM has supplied the grid; updates raised before that
            // are not replayed.
            _DeviceGridVM?.UpdateLocal_(_LdsVM, localIP, status,
                GlobalInstance.I.ConvertToString(DateTime.Now, "--"), exchangeInfos);
        }

        internal void SetMainWindowVM(MainPageDeviceGridVM deviceGridVM)
        {
            _DeviceGridVM = deviceGridVM;
        }

        internal void ReplacePack(string localIP, StgExchange_Pack pack)
        {
            GetLocalInfo(localIP).ReplacePack(pack);
        }

        internal void UpdateLicenseInfo(string localIP, StgLicenseInfo info)
        {
            GetLocalInfo(localIP).UpdateLicenseInfo(info);
        }

        internal void ReplaceGM0Info(string localIP, List<StgRsltInfo> gm0Infos)
        {
            GetLocalInfo(localIP).ReplaceGM0Info(gm0Infos);
        }

        internal void SetStatus(string localIP, GatewayLocalStatus status)
        {
            GetLocalInfo(localIP).SetStatus(status);

            // Offline triggers two grid updates: SetStatus raises one with the old exchange info,
            // and ReplacePack raises another with an empty list.
            if (status == GatewayLocalStatus.Offline)
            {
                ReplacePack(localIP, new StgExchange_Pack { });
                ReplaceGM0Info(localIP, new List<StgRsltInfo>());


                // Clearing the license flag means the next GetLicense request fetches a fresh
                // license once the IP reconnects.
                GetLocalInfo(localIP).InvalidateLicenseInfo();
            }
        }

        internal void SetExchangeTime(string localIP, DateTime dt)
        {
            GetLocalInfo(localIP).SendExchangeTime = dt;
        }

        /// <summary>
        /// For an IP that was never set, this returns DateTime.MinValue, the initial value in
        /// LocalInfoVM.
        /// </summary>
        internal DateTime GetExchangeTime(string localIP)
        {
            return GetLocalInfo(localIP).SendExchangeTime;
        }
    }
}
