namespace Mivatix.Utility.Model.Azure.IoTMessages;

/// <summary>
/// IoTMsgNo 請求類別之列舉
/// </summary>
public enum IoTMsgNo_ReqType
{
    /// <summary>
    /// 未定義
    /// </summary>
    None,
    /// <summary>
    /// Client-to-Gateway
    /// App-to-Gateway
    /// </summary>
    T0_GM0 = 1,
    /// <summary>
    /// Gateway-to-Gateway
    /// </summary>
    T1_GC1,
    /// <summary>
    /// Cloud-to-Gateway
    /// </summary>
    T2_GW99,
    /// <summary>
    /// Gateway-to-Cloud
    /// </summary>
    T3_GB08
}
