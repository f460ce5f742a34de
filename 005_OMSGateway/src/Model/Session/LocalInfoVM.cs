using Mivatix.Utility.Model.Gateway;
using System;
using System.Collections.Generic;
using System.Linq;
using Mivatix.GRPC;
using Serilog;

namespace OMSGateway.Model.Session
{
    /// <summary>
    /// Per-device state; starts Unknown with an empty pack, no license and SendExchangeTime at
    /// DateTime.MinValue.
    /// </summary>
    class LocalInfoVM
    {
        private ILogger _logger { get; set; }

        public string LocalIP
        {
            get
            {
                return _localIP;
            }
        }

        GatewayLocalStatus _status { get; set; }
        public GatewayLocalStatus Status
        {
            get { return _status; }
        }

        StgExchange_Pack _Pack { get; set; }
        public StgExchange_Pack Pack
        {
            get { return _Pack; }
        }

        List<StgRsltInfo> _GM0Infos { get; set; }
        public List<StgRsltInfo> GM0Infos
        {
            get { return _GM0Infos; }
        }

        internal LocalInfoVM(ILogger logger, string localIP)
        {
            _logger = logger;
            _localIP = localIP;

            _status = GatewayLocalStatus.Unknown;
            _Pack = new StgExchange_Pack { };
            _GM0Infos = new List<StgRsltInfo>();

            SendExchangeTime = DateTime.MinValue;
            IsGetLicense = false;
            LicenseRawJson = "";
            OmscToken = "";
            RejectedOmscToken = "";

        }

        public event Action<string, GatewayDeviceStatusType, List<StgExchange_Info>> OnUpdate;

        private string _localIP { get; set; }

        public DateTime SendExchangeTime { get; set; }
        public bool IsGetLicense { get; set; }
        public string LicenseRawJson { get; set; }
        public string OmscToken { get; set; }

        /// <summary>
        /// OMSC reported our cached OmscToken as invalid (e.g. server restarted).
        /// The value carried in the next GetLicense request's rejected_token field.
        /// Kept after the refetch completes so OMSL still knows OMSC rejected it
        /// (otherwise OMSL's own cache would re-inject the same rejected token).
        /// Cleared when OMSC hands back a new token.
        /// </summary>
        public string RejectedOmscToken { get; private set; }

        internal void SetStatus(GatewayLocalStatus status)
        {
            _logger.Information($"{_localIP} statusChenged, {_status} -> {status}");
            _status = status;

            // Each status change pushes a copy of the current exchange info, so the grid never
            // holds the live list.
            OnUpdate?.Invoke(_localIP, _status.ConvertToDevice(), _Pack.ExchangeInfo.ToList());
        }
        internal void ReplacePack(StgExchange_Pack pack)
        {
            _Pack = pack;
            // GM0 info is rebuilt from the new pack, overwriting any value set through
            // ReplaceGM0Info.
            _GM0Infos = pack.JsonRslts.ToList();

            OnUpdate?.Invoke(_localIP, _status.ConvertToDevice(), _Pack.ExchangeInfo.ToList());
        }

        internal void ReplaceGM0Info(List<StgRsltInfo> gm0Infos)
        {
            // No OnUpdate here, so the grid is not refreshed when only GM0 info changes.
            _GM0Infos = gm0Infos;
        }

        internal void UpdateLicenseInfo(StgLicenseInfo stgLicense)
        {
            IsGetLicense = true;
            LicenseRawJson = stgLicense.JsonRaw;
            OmscToken = stgLicense.OmscToken;
            // A new token from OMSC ends the rejected state, so the next request no longer carries
            // a rejected token.
            RejectedOmscToken = "";
        }

        /// <summary>
        /// Mark the cached license (including OmscToken) as invalid so the next
        /// GetLicense request fetches a fresh one.
        /// </summary>
        internal void InvalidateLicenseInfo()
        {
            _logger.Information($"{_localIP} license invalidated, will request a new one.");
            // OmscToken and RejectedOmscToken are kept; only the flag drives the refetch.
            IsGetLicense = false;
        }

        /// <summary>
        /// OMSC responded "invalid token" for our cached OmscToken. Drop the
        /// cached token, but remember it in RejectedOmscToken so the refetch
        /// can tell OMSL to skip its own cache (which would otherwise hand
        /// the same rejected token back).
        /// </summary>
        internal void MarkOmscTokenRejected()
        {
            _logger.Information($"{_localIP} OMSC token rejected, will ask OMSL to re-login.");
            // If called twice before a new token arrives, the same token is stored again, so the
            // value stays stable.
            RejectedOmscToken = OmscToken;
            IsGetLicense = false;
        }
    }

}
