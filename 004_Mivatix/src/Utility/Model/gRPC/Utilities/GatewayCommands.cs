namespace Mivatix.Utility.Model.gRPC.Utilities;

/// <summary>
/// <para>由Gateway送至雲端的指令代號定義</para>
/// <para>此定義必須包含迴圈通訊，不可有例外情況。</para>
/// </summary>
public enum FromGatewayCommand
{
    /// <summary>
    /// Codes are grouped by function in blocks of hundreds. GetLicense takes 10202 and Exec_Request
    /// takes 10302 implicitly.
    /// </summary>
    None = 0,
    /// <summary>
    /// gRPC連線確認
    /// </summary>
    CheckConnection = 10101,
    /// <summary>
    /// gRPC連線成功
    /// </summary>
    ConnectionSuccess = 10102,
    /// <summary>
    /// gRPC連線失敗
    /// </summary>
    ConnectionError = 10103,
    /// <summary>
    /// 取得設定資訊
    /// DownlaodClient
    /// </summary>
    GetInfo = 10111,
    /// <summary>
    /// 交換Gateway資訊
    /// UPlaodClient
    /// </summary>
    ExchangeInfo = 10201,
    /// <summary>
    /// 取得Gateway授權資訊
    /// </summary>
    GetLicense,
    /// <summary>
    /// 傳送GM0請求
    /// </summary>
    GM0_Request = 10301,
    /// <summary>
    /// 傳送Exec請求
    /// </summary>
    Exec_Request
}

/// <summary>
/// <para>由雲端送至Gateway的指令代號定義</para>
/// <para>此定義必須包含迴圈通訊，不可有例外情況。</para>
/// </summary>
public enum ToGatewayCommand
{
    /// <summary>
    /// Every member carries a target attribute, so a new code must add one or lookups by attribute
    /// will find none.
    /// </summary>
    [ToGatewayCommandTarget(ToGatewayCommandTarget.None)]
    None = 0,
    /// <summary>
    /// gRPC連線確認回應
    /// </summary>
    [ToGatewayCommandTarget(ToGatewayCommandTarget.HG)]
    CheckConnection_R = 20101,
    /// <summary>
    /// 交換Gateway資訊
    /// </summary>
    [ToGatewayCommandTarget(ToGatewayCommandTarget.HG)]
    ExchangeInfo_R = 20201,
    /// <summary>
    /// 取得/檢查Gateway授權資訊
    /// DownlaodClient的回應
    /// </summary>
    [ToGatewayCommandTarget(ToGatewayCommandTarget.HG)]
    GetLicenese_R = 20202,
    /// <summary>
    /// 回應Gateway請求
    /// 訊息上傳之回應
    /// </summary>
    [ToGatewayCommandTarget(ToGatewayCommandTarget.Cloud)]
    GM0_Response = 20301,
    /// <summary>
    /// 回應Gateway請求
    /// </summary>
    [ToGatewayCommandTarget(ToGatewayCommandTarget.Cloud)]
    Exec_Response = 20302
}

/// <summary>
/// HG and Cloud decide which side handles a ToGatewayCommand. None is only for the None command.
/// </summary>
public enum ToGatewayCommandTarget
{
    None,
    HG,
    Cloud
}
