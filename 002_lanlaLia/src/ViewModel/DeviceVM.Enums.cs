namespace lanlaLia.ViewModel
{
    public partial class DeviceVM
    {
        /// <summary>
        /// ACU result codes as the device reports them (-1 to 21, cast directly by
        /// TryParseACUStatus).
        /// </summary>
        public enum ACUStatusEnums
        {
            NonCameraDevice = -1,
            Processing = 0,
            Success = 1,
            Target_Position_Error = 2,
            HID_Connection_Error = 3,
            Reset_Error = 4,
            ShowTest_Pattern_Error = 5,
            Set_Camera_Error = 6,
            Get_Camera_Error = 7,
            Camera_ROI_Error = 8,
            Camera_Rough_Auto_Tune_Error = 9,
            Camera_Find_Points_Error = 10,
            Camera_Auto_Tune_Error = 11,
            Camera_Take_Picture_E = 12,
            Camera_Get_RGB_Error = 13,
            Calculate_Uniformity_Error = 14,
            Camera_Busy_Error = 15,
            Camera_General_Error = 16,
            Operation_DoesNot_Support_This_Gamma = 17,
            The_Image_Is_Overexposed = 18,
            The_Image_Is_Underexposed = 19,
            Timeout = 20,
            Unknown = 21,
        }

        /// <summary>
        /// ActiveFocus status codes as the device reports them (-1 to 24, cast directly by
        /// TryParseAFStatus). NonCameraDevice and Unknown are set by the app.
        /// </summary>
        public enum ActiveFocusStatusEnums
        {
            NonCameraDevice = -2,
            Processing = -1,
            Success = 0,
            HID_ConnectError = 1,
            UVC_ConnectError = 2,
            ReadInitialFileError = 3,
            GetFocusVauleError = 4,
            Set_ROI_Error = 5,
            Image_Capture_Error = 6,
            Select_ROI_Error = 7,
            GetFocusPatternError = 8,
            GetColorWheelSpeedError = 9,
            GetCeilingRearError = 10,
            Search_ROI_Error = 11,
            TakePictureBeforeError = 12,
            TakePictureAfterError = 13,
            Get_W_RGB_Error = 14,
            Calibration_Failed = 15,
            OverExposureError = 16,
            W_RGB_Error = 17,
            Camera_Is_Busy = 18,
            Image_Recognition_Error = 19,
            Operation_Does_Not_Support_Lens_Lock = 20,
            Image_Recognition_Error2 = 21,
            Calibration_Failed2 = 22,
            Unknown = 25,
        }
    }
}
