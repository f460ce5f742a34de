/*
 * Abstracts building an Azure IoT DeviceClient from a logger, client options, a connection-status
 * handler and a retry policy.
 */
using Microsoft.Azure.Devices.Client;
using Serilog;
using System.Threading.Tasks;

namespace Mivatix.Utility.Model.Azure;

public interface ICustomAzureClientSetting
{
    Task<DeviceClient> CreateClient(ILogger logger, ClientOptions clientOptions, ConnectionStatusChangesHandler statusChangeHandler,IRetryPolicy retryPolicy);
}
