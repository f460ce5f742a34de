using Mivatix.Utility.Model.Gateway;
using System;
using System.Collections.Generic;

namespace Mivatix.Utility.Model.Azure.IoTMessages;

/// <summary>
/// Gateway送至雲端的訊息共同欄位；sn 是 Gateway 的 GUID，device_time 是建立訊息的 UTC 時間
/// </summary>
public class IoTMsgResponseGeneral
{
    public string message_no { get; set; }
    public string message_type { get; set; }
    public string sn { get; set; }
    public DateTime? device_time { get; set; }
}

/// <summary>
/// One OMSL's answer to GM0: its status and the device status objects it returned.
/// </summary>
public class IoTMsgResponse_T0_Gateway
{
    public string local_ip { get; set; }
    public GatewayLocalStatus status { get; set; }
    public List<object> rslt { get; set; }

    public IoTMsgResponse_T0_Gateway()
    {
    }

    public IoTMsgResponse_T0_Gateway(string localIP, GatewayLocalStatus status, List<object> rslt)
    {
        local_ip = localIP;
        this.status = status;
        this.rslt = rslt;
    }
}

/// <summary>
/// GM0 回應
/// </summary>
public class IoTMsgResponse_T0_GM0 : IoTMsgResponseGeneral
{
    public List<IoTMsgResponse_T0_Gateway> gateway { get; set; }

    public static IoTMsgResponse_T0_GM0 CreateBasic(string gwGuid, List<IoTMsgResponse_T0_Gateway> gateway)
    {
        return new IoTMsgResponse_T0_GM0()
        {
            message_no = "GM0",
            message_type = "monitor",
            sn = gwGuid,
            device_time = DateTime.UtcNow,
            gateway = gateway,
        };
    }
}

public class IoTMsgResponse_T1_Gateway
{
    public string local_ip { get; set; }
    public List<object> rslt { get; set; }
}

/// <summary>
/// GC*/GB* 執行結果的回應 (GM1, GM6, GM22, GM27 ...)
/// </summary>
public class IoTMsgResponse_T1_GM1 : IoTMsgResponseGeneral
{
    public List<IoTMsgResponse_T1_Gateway> gateway { get; set; }

    public static IoTMsgResponse_T1_GM1 CreateBasic(string gwGuid, string msgNo, List<IoTMsgResponse_T1_Gateway> gateway)
    {
        return new IoTMsgResponse_T1_GM1()
        {
            message_no = msgNo,
            message_type = "monitor",
            sn = gwGuid,
            device_time = DateTime.UtcNow,
            gateway = gateway,
        };
    }

    /// <summary>
    /// The request's number under "GM": GC1 gives GM1, GC22 gives GM22, GB08 gives GM8.
    /// </summary>
    public static string MsgNoConvert(string reqNo)
    {
        return "GM" + int.Parse(reqNo.Substring(2));
    }
}

public class IoTMsgResponse_T2_Exec
{
    public string rename { get; set; }
    public string unpair { get; set; }
}

/// <summary>
/// GW01 / GW99 回應: the exec field carries the name or the unpair argument now in effect.
/// </summary>
public class IoTMsgResponse_T2_GW99 : IoTMsgResponseGeneral
{
    public IoTMsgResponse_T2_Exec exec { get; set; }

    public static IoTMsgResponse_T2_GW99 CreateBasicGW01(string gwGuid, string name)
    {
        return new IoTMsgResponse_T2_GW99()
        {
            message_no = "GW01",
            sn = gwGuid,
            device_time = DateTime.UtcNow,
            exec = new IoTMsgResponse_T2_Exec() { rename = name },
        };
    }

    public static IoTMsgResponse_T2_GW99 CreateBasicGW99(string gwGuid, string arg)
    {
        return new IoTMsgResponse_T2_GW99()
        {
            message_no = "GW99",
            sn = gwGuid,
            device_time = DateTime.UtcNow,
            exec = new IoTMsgResponse_T2_Exec() { unpair = arg },
        };
    }
}

public class IoTMsgResponse_T3_Rslt
{
    public string ErrorType { get; set; }
    public string IoTBody { get; set; }
    public string SysError { get; set; }
}

/// <summary>
/// GF01: a cloud message the gateway could not handle
/// </summary>
public class IoTMsgResponse_T3_GF01 : IoTMsgResponseGeneral
{
    public IoTMsgResponse_T3_Rslt rslt { get; set; }

    public static IoTMsgResponse_T3_GF01 CreateBasic(string gwGuid, IoTMsgResponse_T3_Rslt rslt)
    {
        return new IoTMsgResponse_T3_GF01()
        {
            message_no = "GF01",
            sn = gwGuid,
            device_time = DateTime.UtcNow,
            rslt = rslt,
        };
    }
}
