using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace OMSGateway.Model
{
    /// <summary>
    /// For global variable
    /// </summary>
    internal static class GlobalVariable
    {
        #region FilePath / Folder Name
        /// <summary>
        /// File path of exe
        /// </summary>
        internal static string AssemblyExeLocation
        => Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// Absolute path of exe directory.
        /// </summary>
        internal static string AssemblyExeDirectory
        => Path.GetDirectoryName(AssemblyExeLocation);

        #endregion

        #region Const or Static
        /// <summary>
        /// For firmware to update
        /// </summary>
        internal static string SoftwareVersion
        => "4.0.3";
        
        /// <summary>
        /// File name of user settings Json
        /// </summary>
        internal static string UserSettingsFileName
        => "setting.json";

        /// <summary>
        /// File name of local device info
        /// </summary>
        internal static string LocalDeviceSettingsFileName
        => "local_device_info.json";

        /// <summary>
        /// Folder name of logs
        /// </summary>
        internal static string LogFolder
        => "logs";

        /// <summary>
        /// First port tried for the local gRPC service.
        /// </summary>
        internal static int GRpcInitPort
        => 16888;

        /// <summary>
        /// Age in minutes after which a queued message is dropped.
        /// </summary>
        internal static int MsgTimeoutDropMinute
        => 5;

        /// <summary>
        /// Seconds between GM0 sends toward local devices.
        /// </summary>
        internal static int G2L_GM0_SendIntervalSecond
        => 5;
        
        /// <summary>
        /// Seconds between session conversion passes from local devices to the cloud.
        /// </summary>
        internal static int L2C_SessionConvertItervalSecond
        => 1;

        /// <summary>
        /// Seconds between session conversion passes from the cloud to local devices.
        /// </summary>
        internal static int C2L_SessionConvertItervalSecond
        => 1;

        /// <summary>
        /// Seconds between passes that run commands aimed at the gateway.
        /// </summary>
        internal static int ToG_ExecuteItervalSecond
        => 1;

        /// <summary>
        /// Seconds a single message may take to be handled.
        /// </summary>
        internal static int MessageHandleTimeoutSecond
        => 10;

        /// <summary>
        /// Seconds of lead used when deciding the cloud connection should be dropped.
        /// </summary>
        internal static int AzureDropBeforeSecond
        => 10;

        /// <summary>
        /// Delay in milliseconds before activation is retried.
        /// </summary>
        internal static int AzureActivateRetryDelayMS
        => 5000;

        /// <summary>
        /// Milliseconds the activation loading dialog may run, 60 seconds.
        /// </summary>
        internal static int AzureActivateLoadingTimeoutMS
        => 60000;

        /// <summary>
        /// Delay in milliseconds before the cloud connection is retried.
        /// </summary>
        internal static int AzureConnectionRetryDelayMS
        => 5000;

        /// <summary>
        /// Seconds TaskHelper waits before forcing the connection closed after an unpair.
        /// </summary>
        internal static int AzureUnpairCancelFallbackSecond
        => 10;


        /// <summary>
        /// Used in win registry
        /// </summary>
        internal static string RootFolderName
        => "Mivatix Management Suite Hybrid";

        /// <summary>
        /// Used in win registry
        /// </summary>
        internal static string RootLeafFolderName
        => "Hybrid Gateway";

        /// <summary>
        /// Used in Program
        /// </summary>
        internal static string MutexAppName
        => "Mivatix.HybridGateway";

        /// <summary>
        /// Key for max instance, gw guid and work directory for gateway
        /// </summary>
        internal static string REG_Key_Base
        => @"SOFTWARE\Mivatix";

        /// <summary>
        /// Value name for working directory of gateway.
        /// </summary>
        internal static string REG_Name_WkDir
        => "HG_Workdir";

        /// <summary>
        /// Value name for gw guid of gateway.
        /// Used to pair to OMS.
        /// </summary>
        internal static string REG_Name_Guid
        => "HG_Guid";
        #endregion
       
        #region ExternalInteractionString
        /// <summary>
        /// The appSettings value of OMSGateway.exe.config under the caller's name, else the default.
        /// </summary>
        internal static string Setting(string defaultValue, [CallerMemberName] string key = null)
        => ConfigurationManager.AppSettings[key] ?? defaultValue;

        /// <summary>
        /// Activation endpoints for each environment; only one is meant to be in use at a time.
        /// </summary>
        internal static string Url_AzureActivateQA
        => "https://qa-device-api.example/GatewayActivate";
        internal static string Url_AzureActivateTest
        => "https://test-device-api.example/GatewayActivate";
        internal static string Url_AzureActivate
        => Setting("https://device-api.example/GatewayActivate");

        /// <summary>
        /// Provisioning host used outside mainland China, where the .cn host is used instead.
        /// </summary>
        internal static string Url_AzureDpsGlobal
        => Setting("global.azure-devices-provisioning.net");

        internal static string Url_AzureDpsGlobalCN
        => Setting("global.azure-devices-provisioning.cn");

        /// <summary>
        /// NTP server for common timestomp
        /// </summary>
        internal static string Url_NtpServer
        => Setting("time.google.com");

        /// <summary>
        /// NTP server for China (Mainland)
        /// </summary>
        internal static string Url_NtpServerCN
        => Setting("cn.pool.ntp.org");
        #endregion
    }
}
