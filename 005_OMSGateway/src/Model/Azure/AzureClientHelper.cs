/*
 * Activates the gateway against a web endpoint and keeps a single Azure IoT device connection
 * running from stored DPS values. TryDecryptKey first recovers a pairing code. Activate then posts
 * it, and a successful result carries the registration id, key, scope id and account name.
 * ConnectAzure reads DPS values from the settings view model and wraps them in a
 * CustomAzureClientSettingByDps. It asks the factory built by CreateGetAzureDeviceClient for a
 * client and awaits that client's run. A lock-guarded flag keeps runs from overlapping, and
 * CancelConnection reaches the active run through the AzureIoTClient property.
 */
using Microsoft.Azure.Devices.Provisioning.Client;
using Flurl.Http;
using OMSGateway.Model.Session;
using OMSGateway.Model.Utility;
using OMSGateway.View.ViewModel;
using Mivatix.Utility.Model.Azure;
using Mivatix.Utility.Model.RelayItem;
using Mivatix.Utility.Model.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OMSGateway.Model.Azure
{
    /// <summary>
    /// JSON body returned by the activation endpoint. Activate judges success by StatusCode and
    /// Content inside this body, not by the HTTP status. On success it copies guid,
    /// derivedDeviceId, scopeId and AccountName.
    /// </summary>
    class AzureClientActivateResponseJson
    {
        public string ConnectionString { get; set; }
        public string guid { get; set; }
        public string secretKey { get; set; }
        public string AccountName { get; set; }
        public string scopeId { get; set; }
        public string derivedDeviceId { get; set; }
        public string StatusCode { get; set; }
        public string Content { get; set; }
    }

    /// <summary>
    /// Outcome of Activate. On success the four credential fields are filled and FailedResponses
    /// stays null. On failure only FailedResponses is set, with one entry per attempt.
    /// </summary>
    class AzureClientActivateResult
    {
        public bool IsSuccess { get; set; }
        public List<AzureClientActivateFailedResponse> FailedResponses { get; set; }
        public string RegistrationId { get; set; }
        public string PrimaryKey { get; set; }
        public string ScopeId { get; set; }
        public string OmscAccountName { get; set; }
    }

    /// <summary>
    /// One attempt formatted on a single line for logging. StatusCode is null when no HTTP status
    /// came back.
    /// </summary>
    class AzureClientActivateFailedResponse
    {
        public string Url { get; set; }
        public string StatusCode { get; set; }
        public string Content { get; set; }

        public override string ToString() => $"Url: {Url}, Code: {StatusCode}, Content: {Content}";
    }

    /// <summary>
    /// The three values needed to register with the provisioning service; UserSettings_Azure stores
    /// them encrypted.
    /// </summary>
    public class AzureClientDpsConnectionInfo
    {
        public string RegistrationId { get; set; }
        public string PrimaryKey { get; set; }
        public string ScopeId { get; set; }
    }
    
    /// <summary>
    /// Produced from the SDK's ConnectionStatus by the handler in CreateGetAzureDeviceClient. Any
    /// SDK value without its own case becomes Disconnected.
    /// </summary>
    public enum CusAzureConnectionStatus
    {
        // The client is not connected.
        Disconnected = 0,

        // The client is now connected.
        Connected = 1,

        // Disconnected. Retrying
        Disconnected_Retrying = 2,

        // Disabled, won't try reconnecting. 
        Disabled = 3,
    }

    class AzureClientHelper
    {
        /// <summary>
        /// Invoked at the start of every ConnectAzure run, before the client is created.
        /// </summary>
        public Action ConnectionInit;
        /// <summary>
        /// Builds a new client from the DPS setting for each run; CreateGetAzureDeviceClient
        /// returns such a factory.
        /// </summary>
        public Func<ICustomAzureClientSetting, CustomAzureDeviceClient> CreateGetClient;

        /// <summary>
        /// Set only while RunConnection is in progress and cleared in a finally block, so between
        /// runs CancelConnection has nothing to act on.
        /// </summary>
        CustomAzureDeviceClient AzureIoTClient { get; set; }

        readonly object AzureConnectingLock = new object();

        internal AzureClientHelper(Action connectionInit, Func<ICustomAzureClientSetting, CustomAzureDeviceClient> createGetClient)
        {
            ConnectionInit = connectionInit;
            CreateGetClient = createGetClient;
        }

        public void CancelConnection()
        {
            // When no run is active the reference is null and the call does nothing.
            AzureIoTClient?.CancelConnection();
        }

        /// <summary>
        /// True from the moment a run passes its checks until that run's outer finally block; it is
        /// only changed under AzureConnectingLock.
        /// </summary>
        public bool AzureConnecting { get; private set; }
        
        #region Connect Azure
        public async Task ConnectAzure(Serilog.ILogger logger, UserSettingsVM settingVM)
        {
            AzureClientDpsConnectionInfo ci = null;
            // The check and the set happen under one lock, so two concurrent callers can't both
            // start a run; the second one returns at once.
            lock(AzureConnectingLock)
            {
                if(AzureConnecting)
                {
                    return;
                }
                // Missing or incomplete DPS values end the call silently and leave AzureConnecting
                // false.
                if(!settingVM.TryGetDpsCI(out ci))
                {
                    return;
                }
                if(ci == null)
                {
                    return;
                }
                AzureConnecting = true;
            }

            try
            {
                var dpsSetting = new CustomAzureClientSettingByDps(ci.RegistrationId, ci.PrimaryKey, settingVM.AzureDpsEndpoint, ci.ScopeId);

                logger.Information("Azure connection start");
                ConnectionInit();
                
                AzureIoTClient = CreateGetClient(dpsSetting);

                // The inner finally drops the client reference however RunConnection ends, before
                // the outer handlers log.
                try
                {
                    await AzureIoTClient.RunConnection();
                }
                finally
                {
                    AzureIoTClient = null;
                }
                
                logger.Information("Azure connection end");
            }
            catch(OperationCanceledException ex)
            {
                // After cancellation the method returns, but the outer finally still clears
                // AzureConnecting.
                logger.Log("Azure connection Operation Canceled", ex);
                return;
            }
            catch(ProvisioningTransportException ex)
            {
                // Like every exception caught here, this one is logged and not rethrown, so the
                // caller sees the task complete normally.
                logger.Log("Azure connection created failed, clear dps", ex);
            }
            catch(Exception ex)
            {
                logger.Log("Unrecoverable exception caught", ex);
            }
            finally
            {
                // Clearing the flag under the lock lets the next ConnectAzure call start a fresh
                // run.
                lock(AzureConnectingLock)
                {
                    AzureConnecting = false;
                }
            }
        }
        #endregion

        #region Create Azure Device Client
        /// <summary>
        /// Returns a factory instead of a client, so each run gets a new client with its own
        /// logger, all wired to the same callbacks. Any callback left null is skipped.
        /// </summary>
        public static Func<ICustomAzureClientSetting, CustomAzureDeviceClient> CreateGetAzureDeviceClient(
            Func<DateTime, SessionG2CRelayItem> tryDequeueG2C = null,
            Action sentG2CMsg = null,
            Action<SessionC2GRelayItem> receiveC2GMsg = null,
            Action<CusAzureConnectionStatus> statusChanged = null
            )
        {
            return (dpsSetting) =>
            {
                var theLogger = GlobalInstance.I.CreateLogger($"AzureClient");
                var iotClient = new CustomAzureDeviceClient(theLogger);
                iotClient.SetCusClientSetting(dpsSetting);

                // Without a tryDequeueG2C callback the client receives null, meaning there is
                // nothing to send.
                iotClient.TryDequeueG2C += creationTime => tryDequeueG2C?.Invoke(creationTime);
                iotClient.SentG2CMsg += () =>
                {
                    sentG2CMsg?.Invoke();
                };
                iotClient.RecevieC2GMsg += item =>
                {
                    receiveC2GMsg?.Invoke(item);
                };
                iotClient.StatusChanged += status =>
                {
                    // Connected, Disconnected_Retrying and Disabled map one to one. Disconnected
                    // and any other value report Disconnected.
                    switch(status)
                    {
                        case Microsoft.Azure.Devices.Client.ConnectionStatus.Connected:
                            statusChanged?.Invoke(CusAzureConnectionStatus.Connected);
                            break;
                        case Microsoft.Azure.Devices.Client.ConnectionStatus.Disconnected_Retrying:
                            statusChanged?.Invoke(CusAzureConnectionStatus.Disconnected_Retrying);
                            break;
                        case Microsoft.Azure.Devices.Client.ConnectionStatus.Disabled:
                            statusChanged?.Invoke(CusAzureConnectionStatus.Disabled);
                            break;
                        case Microsoft.Azure.Devices.Client.ConnectionStatus.Disconnected:
                        default:
                            statusChanged?.Invoke(CusAzureConnectionStatus.Disconnected);
                            break;
                    }
                };

                return iotClient;
            };
        }
        #endregion

        #region Activate

        /// <summary>
        /// Tries the IV for the current five-minute window first, then the previous window, then
        /// the next. Example: at Unix time 1,700,000,000 the window is 1,700,000,000 / 300 =
        /// 5,666,666. Its seven digits are followed by the fixed suffix and cut to 16 characters,
        /// keeping nine suffix characters. Windows 5,666,665 and 5,666,667 are tried after that.
        /// </summary>
        public static bool TryDecryptKey(Serilog.ILogger logger, string pairCode, out string decrypt)
        {
            try
            {
                long unixTimeSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                int[] offsets = new int[] { 0, -1, 1 };
                foreach(var timeOffset in offsets)
                {
                    try
                    {
                        long iv = (unixTimeSeconds / 300) + timeOffset;
                        var ivString = iv.ToString() + "OMSGatewayOMSGateway";
                        ivString = ivString.Substring(0, 16);
                        // The first decryption that does not throw is returned. A throwing attempt
                        // is swallowed and the next offset is tried.
                        decrypt = CryptographyUtility.DecryptDataWithAes(pairCode, ivString);
                        return true;
                    }
                    catch
                    { }
                }
            }
            catch(Exception ex)
            {
                logger.StaticLogError("TryDecryptKey Error", ex);
            }
            // Reached when all three offsets threw or an outer error occurred; decrypt is then
            // null.
            logger.StaticLogError($"TryDecryptKey failed");
            decrypt = null;
            return false;
        }

        /// <summary>
        /// Posts the decrypted pairing code together with the gateway guid, name and account id, up
        /// to three times. It waits GlobalVariable.AzureActivateRetryDelayMS before the second and
        /// third attempts.
        /// </summary>
        public static async Task<AzureClientActivateResult> Activate(string url, string gatewayGuid, string gatewayName, string decrypt, string currAccountId)
        {
            var data = new { PairingCode = decrypt, GatewayName = gatewayName, GatewayGuid = gatewayGuid, AccountId = currAccountId };

            var failedResponse = new List<AzureClientActivateFailedResponse>();
            for(int i=0; i<3; i++)
            {
                if(i != 0)
                {
                    await Task.Delay(GlobalVariable.AzureActivateRetryDelayMS);
                }
                AzureClientActivateResponseJson response = null;
                try
                {
                    response = await url.PostJsonAsync(data).ReceiveJson<AzureClientActivateResponseJson>();
                    // Every body that arrives is recorded, including one that then succeeds; the
                    // list is only returned when all attempts fail.
                    failedResponse.Add(new AzureClientActivateFailedResponse { Url = url, StatusCode = response.StatusCode, Content = response.Content });
                }
                catch(FlurlHttpException ex)
                {
                    // Flurl throws this for a non-success HTTP status or a failed call. The body
                    // is read for the record, and if reading it fails, that failure message is
                    // recorded in its place.
                    string body;
                    try
                    {
                        body = await ex.GetResponseStringAsync();
                    }
                    catch(Exception exRead)
                    {
                        body = $"(read body failed: {exRead.Message})";
                    }
                    failedResponse.Add(new AzureClientActivateFailedResponse
                    {
                        Url = ex.Call.Request.Url.ToString(),
                        StatusCode = ex.StatusCode?.ToString(),
                        Content = $"{ex.Message} / Body: {body}"
                    });
                }
                catch(Exception ex)
                {
                    failedResponse.Add(new AzureClientActivateFailedResponse { Url = url, StatusCode = null, Content = ex.Message });
                }
                // Success needs both StatusCode "200" and Content "OK" in the body. A "200" with
                // any other content leads to another attempt.
                if(response?.StatusCode == "200")
                {
                    if(response.Content == "OK")
                    {
                        // RegistrationId is taken from guid and PrimaryKey from derivedDeviceId.
                        return new AzureClientActivateResult 
                        { 
                            IsSuccess = true,
                            RegistrationId = response.guid,
                            PrimaryKey = response.derivedDeviceId,
                            ScopeId = response.scopeId,
                            OmscAccountName = response.AccountName,
                        };
                    }
                }
                response = null;
            }

            return new AzureClientActivateResult 
            { 
                IsSuccess = false, 
                FailedResponses = failedResponse 
            };
        }

        #endregion
    }
}
