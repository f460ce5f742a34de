using System.ComponentModel;

namespace lanlaLia.Interface
{
    public enum JsonRpcEnumConnectionCode
    {
        Unknown,
        Success,
        PasswordError,
        Timeout,
    }

    /// <summary>
    /// Functions a device lists in the "func" table of its greeting; [Description] is the name it
    /// lists.
    /// </summary>
    public enum JsonRpcEnumFunction
    {
        [Description("OSDCloneExport")]
        OSDCloneExport,
        [Description("OSDCloneImport")]
        OSDCloneImport,
    }

    /// <summary>
    /// JSON-RPC request methods; [Description] is the "method" value sent.
    /// </summary>
    public enum JsonRpcEnumRequestMethod
    {
        [Description("Authentication")]
        Authentication,
        #region OC hub
        [Description("IsConnected")]
        IsConnected,
        [Description("BaudRate")]
        BaudRate,
        [Description("PortStatus")]
        PortStatus,
        [Description("PortAuto")]
        PortAuto,
        [Description("PortManual")]
        PortManual,
        [Description("RawCommand")]
        RawCommand,
        #endregion
        [Description("GetPortraitMode")]
        GetPortraitMode,
        [Description("SetPortraitMode")]
        SetPortraitMode,
        [Description("TransferOSD")]
        TransferOSD,
        #region Smart calibration
        [Description("doACUFunction")]
        doACUFunction,
        [Description("applyACUResult")]
        applyACUResult,
        [Description("resetCUFunction")]
        resetCUFunction,
        [Description("getACUTarget")]
        getACUTarget,
        [Description("setACUTarget")]
        setACUTarget,
        [Description("showACUTestPattern")]
        showACUTestPattern,
        [Description("getCameraFeature")]
        getCameraFeature,
        [Description("setCameraFeature")]
        setCameraFeature,
        [Description("getPicture")]
        getPicture,
        [Description("doCameraAutoTuneShutterGain")]
        doCameraAutoTuneShutterGain,
        #endregion
        [Description("setProjectorCtrl")]
        setProjectorCtrl,
    }
}
