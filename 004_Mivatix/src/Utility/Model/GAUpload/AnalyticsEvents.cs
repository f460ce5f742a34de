namespace Mivatix.Utility.Model.GAUpload;

/// <summary>
/// 【請依 Google Analytics 設定修改項目】<para />
/// 這是各「Analytics Event」的列舉資料，每次呼叫GA網路傳輸時需提供的參數。<para />
/// 此並非對於GA網站上的「Event」text，是程式自訂的列舉資料。
/// </summary>
public enum AnalyticsEvents
{
    /// <summary>
    /// 啟動程式
    /// </summary>
    G_App_Start,
    /// <summary>
    /// 離開程式
    /// </summary>
    G_App_Close,
    /// <summary>
    /// 離開程式
    /// </summary>
    G_App_Close_OpenDuration,
    /// <summary>
    /// F1即時說明
    /// </summary>
    G_Main_F1,
    /// <summary>
    /// Gateway配對<para />
    /// Category: setting <para />
    /// Action: pair <para />
    /// Label: Gateway配對按鈕
    /// </summary>
    G_Setting_Pair,
    /// <summary>
    /// Gateway配對確定<para />
    /// Category: setting <para />
    /// Action: ok <para />
    /// Label: Gateway配對確定按鈕
    /// </summary>
    G_Setting_PairOK,
    /// <summary>
    /// 更改Gateway名稱<para />
    /// Category: setting <para />
    /// Action: rename <para />
    /// Label: 更改Gateway名稱按鈕
    /// </summary>
    G_Setting_Rename,
    /// <summary>
    /// 更改Gateway名稱<para />
    /// Category: setting <para />
    /// Action: renameOK <para />
    /// Label: 更改Gateway名稱確定
    /// </summary>
    G_Setting_RenameOK,
    /// <summary>
    /// 設定更新時間週期<para />
    /// Category: setting <para />
    /// Action: rename <para />
    /// Label: 設定更新時間週期<para />
    /// Value: 更新時間週期(單位: 秒)，例如:30
    /// </summary>
    G_Setting_UpdateInterval,
    /// <summary>
    /// 設定維護模式<para />
    /// Category: setting <para />
    /// Action: changeMaintenace <para />
    /// Label: 設定維護模式按鈕
    /// </summary>
    G_Setting_MaintenaceMode,
    /// <summary>
    /// 設定語言<para />
    /// Category: setting <para />
    /// Action: changeLanuage <para />
    /// Label: 設定語言按鈕
    /// </summary>
    G_Setting_Language,
    /// <summary>
    /// Gate Grid切換時<para />
    /// Category: grid <para />
    /// Action: switch <para />
    /// Label: 切換Gateway
    /// </summary>
    G_Grid_Switch_Gateway,
    /// <summary>
    /// 程式語言切換時<para />
    /// Category: program <para />
    /// Action: switch <para />
    /// Label: 程式切換語言<para />
    /// Value: 1(英), 2(日)
    /// </summary>
    G_Program_Language,
    /// <summary>
    /// 發生異常時<para />
    /// Category: program <para />
    /// Action: error <para />
    /// Label: 錯誤訊息<para />
    /// </summary>
    G_Error,

    /// <summary>
    /// Events that OMSGateway writes by these names (App, MainWindow, MainWindowVM, UserSettingsVM).
    /// </summary>
    AppInit,
    UnhandledException,
    AppClose_EnterAppExit,
    AppClose_ExitAppForProgramDuration,
    OpenAboutPage,
    PairSuccess,
    RenameGateway,
    Switch_UpdateInterval,
    Switch_MaintenanceMode,
    Switch_LanguageTag,
    Switch_Language,
}
