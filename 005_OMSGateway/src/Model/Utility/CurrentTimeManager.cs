using System;
using System.Threading.Tasks;
using Mivatix.Utility.Model.Utility;
using Serilog;

namespace OMSGateway.Model.Utility
{
    /// <summary>
    /// Keeps the offset between the NTP server's clock and this computer's clock (NTP minus local,
    /// both UTC). IsSetOffset stays false until one query has succeeded.
    /// </summary>
    internal class CurrentTimeManager
    {
        private readonly ILogger _logger;

        internal bool IsSetOffset { get; private set; }
        internal TimeSpan NtpServerOffset { get; private set; }

        internal CurrentTimeManager(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Queries the server on a background task and returns at once; a failure is logged and
        /// leaves the offset unset.
        /// </summary>
        internal void SetTimeByNtp(string ntpServer)
        {
            Task.Run(() =>
            {
                try
                {
                    var ntpNow = NtpHelper.GetNetworkTime(ntpServer);
                    NtpServerOffset = ntpNow - DateTime.UtcNow;
                    IsSetOffset = true;
                    _logger.Information($"NTP offset from {ntpServer}: {NtpServerOffset}");
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, $"NTP query to {ntpServer} failed");
                }
            });
        }
    }
}
