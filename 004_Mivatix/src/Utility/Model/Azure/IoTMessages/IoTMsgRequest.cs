using System.Collections.Generic;

namespace Mivatix.Utility.Model.Azure.IoTMessages;

/// <summary>
/// 雲端送至Gateway的訊息共同欄位；message_no 決定訊息類別 (IoTMsgNoTypeHelper.ToReq)
/// </summary>
public class IoTMsgRequestGeneral
{
    public string message_no { get; set; }
    public string message_type { get; set; }
    public string sn { get; set; }
}

/// <summary>
/// GM0: 要求所有OMSL回報裝置狀態 (message_type "monitor")
/// </summary>
public class IoTMsgRequest_T0_GM0 : IoTMsgRequestGeneral
{
}

/// <summary>
/// One OMSL (local_ip), the devices it addresses and the exec object passed on as execJson.
/// </summary>
public class IoTMsgRequest_Gateway
{
    public string local_ip { get; set; }
    public List<string> device_ip { get; set; }
    public object exec { get; set; }
}

/// <summary>
/// GC*: 控制指令 (message_type "control")
/// </summary>
public class IoTMsgRequest_T1_GC1 : IoTMsgRequestGeneral
{
    public List<IoTMsgRequest_Gateway> gateway { get; set; }
}

/// <summary>
/// GW01 rename / GW99 unpair of the gateway itself
/// </summary>
public class IoTMsgRequest_T2_GW99 : IoTMsgRequestGeneral
{
    public IoTMsgRequest_T2_Exec exec { get; set; }
}

public class IoTMsgRequest_T2_Exec
{
    public string rename { get; set; }
    public string unpair { get; set; }
}

/// <summary>
/// GB*: 廣播指令 (message_type "broadcast")
/// </summary>
public class IoTMsgRequest_T3_GB08 : IoTMsgRequestGeneral
{
    public List<IoTMsgRequest_Gateway> gateway { get; set; }
}
