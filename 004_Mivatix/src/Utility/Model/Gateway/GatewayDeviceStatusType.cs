namespace Mivatix.Utility.Model.Gateway;

/// <summary>
/// Numbers are implicit, with None as 0 and the rest following in declaration order. Keep the order
/// if the values are stored or sent.
/// </summary>
public enum GatewayDeviceStatusType
{
    None,           // Gateway 狀態不存在
    PowerOFF,       // Gateway 狀態已關機
    PowerON,        // Gateway 狀態已開機
    PowerCooling,   // Gateway 狀態關機冷卻中
    PowerWarmup,    // Gateway 狀態開機暖機中
    Disconnected,   // Gateway 狀態連線中斷
    OSDCloneExporting,   // Gateway 狀態OSD Clone匯出中
    OSDCloneImporting,   // Gateway 狀態OSD Clone匯入中
    Process,        // Gateway 狀態尚未收到資料 (a local row before its first update)
}
