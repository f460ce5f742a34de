/*
 * Azure connection state for display. It starts as Disconnected, with a placeholder instead of an
 * update time.
 */
using OMSGateway.Model.Azure;

namespace OMSGateway.Model.Data
{
    class AzureInfo
    {
        internal CusAzureConnectionStatus ConnectionStatus { get; set; }

        internal string LastUpdateTime { get; set; }

        internal AzureInfo()
        {
            ConnectionStatus = CusAzureConnectionStatus.Disconnected;

            LastUpdateTime = "--";
        }
    }
}
