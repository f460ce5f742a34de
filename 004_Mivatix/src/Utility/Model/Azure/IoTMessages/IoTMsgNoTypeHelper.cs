using Mivatix.Utility.Model.gRPC.Utilities;

namespace Mivatix.Utility.Model.Azure.IoTMessages;

/// <summary>
/// message_no 的前兩個字母決定請求類別: GM0, GC*, GW*, GB*.
/// </summary>
public static class IoTMsgNoTypeHelper
{
    public static IoTMsgNo_ReqType ToReq(string msgNo)
    {
        if (msgNo == "GM0")
            return IoTMsgNo_ReqType.T0_GM0;
        if (msgNo == null || msgNo.Length < 3)
            return IoTMsgNo_ReqType.None;

        switch (msgNo.Substring(0, 2))
        {
            case "GC":
                return IoTMsgNo_ReqType.T1_GC1;
            case "GW":
                return IoTMsgNo_ReqType.T2_GW99;
            case "GB":
                return IoTMsgNo_ReqType.T3_GB08;
            default:
                return IoTMsgNo_ReqType.None;
        }
    }

    /// <summary>
    /// The OMSL reply that completes a request: GM0 is answered by GM0_Response, GC* and GB* by
    /// Exec_Response; the others have none.
    /// </summary>
    public static ToGatewayCommand Convert(string msgNo)
    {
        switch (ToReq(msgNo))
        {
            case IoTMsgNo_ReqType.T0_GM0:
                return ToGatewayCommand.GM0_Response;
            case IoTMsgNo_ReqType.T1_GC1:
            case IoTMsgNo_ReqType.T3_GB08:
                return ToGatewayCommand.Exec_Response;
            default:
                return ToGatewayCommand.None;
        }
    }
}
