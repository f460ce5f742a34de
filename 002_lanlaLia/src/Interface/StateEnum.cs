/*
 * Collects the constants and enums that describe device state. The string constants are icon paths
 * and display texts, and the enums give numeric codes for power, mute, error, port, working, task
 * and input states. Several enums give the same meaning different numbers, so a value cannot be
 * moved from one enum to another by casting.
 */
namespace lanlaLia.Interface
{
    public sealed class StateEnum
    {
        #region Texts and icons shown for device states
        /// <summary>
        /// Relative SVG paths for status icons. MainWindow writes the gray path as a literal when
        /// it resets new devices, so renaming a file here does not update that code.
        /// </summary>
        public const string NoImage = "LAN_icon_23/ic_gray_01.svg";
        public const string OnImage = "LAN_icon_23/ic_green_01.svg";
        public const string WarningImage = "LAN_icon_23/ic_orange_01.svg";
        public const string ErrorImage = "LAN_icon_23/ic_red_01.svg";
        public const string LampErrorImage = "LAN_icon_23/ic_error_lamp_01.svg";
        public const string TempErrorImage = "LAN_icon_23/ic_error_temp_01.svg";
        public const string FanErrorImage = "LAN_icon_23/ic_error_fan_01.svg";

        /// <summary>
        /// Texts shown in place of live readings, such as "N/A" for an unknown runtime and " hrs"
        /// after a runtime figure.
        /// </summary>
        public const string RuntimeNA = "N/A";
        public const string RuntimeSymbol = " hrs";
        public const string OffText = "OFF";
        public const string SocText = "°C";
        public const string AVmuteOn = "AV mute";
        public const string AmuteOn = "Audio mute";
        public const string VmuteOn = "Video mute";
        #endregion

        /// <summary>
        /// Power codes run 0 to 5. These differ from WorkingStates, where On is 1, and from
        /// ProjectorState, where On is 2.
        /// </summary>
        public enum PowerStates
        {
            Off = 0,
            Cooling = 1,
            WarmingUp = 2,
            On = 3,
            Unavailable = 4,
            Failure = 5,
        }

        /// <summary>
        /// AudioVideoMuteOff is an alias with the same value as AVmuteOff (3), so converting 3 back
        /// to a name can give either member.
        /// </summary>
        public enum MuteStates
        {
            AmuteOn = 0,
            AmuteOff = 1,
            AVmuteOn = 2,
            AVmuteOff = 3,
            VmuteOn = 4,
            VmuteOff = 5,
            Unavailable = 6,
            Failure = 7,
            AudioVideoMuteOff = AVmuteOff,
        }

        /// <summary>
        /// There are no explicit values, so the members number 0 to 5 in declaration order (NoError
        /// 0 through UnKnown 5).
        /// </summary>
        public enum ErrorStates
        {
            NoError,
            Warning,
            Error,
            Failure,
            Unavailable,
            UnKnown,
        }

        public enum PortConnectStates
        {
            Connected,
            NotConnected,
            Unavailable,
        }

        /// <summary>
        /// The power states take the DeviceVM.Status codes, which HybridGatewayCtrl compares them
        /// with.
        /// </summary>
        public enum WorkingStates
        {
            PowerOFF = 0,
            PowerON = 1,
            PowerCooling = 2,
            PowerWarmup = 3,
            Disconnected = 5,
            /// <summary>
            /// Disconnected is 5, so ActiveFocus takes 6 and each later member adds one, ending
            /// with OSDCloneImporting at 10.
            /// </summary>
            ActiveFocus,
            ActiveColorUniformity,
            CameraAutoTune,
            OSDCloneExporting,
            OSDCloneImporting,
        }

        /// <summary>
        /// DeviceVM.Status values (ThreadWithState.mStatus): 1 on, 2 powering off, 3 powering on,
        /// 5 not reachable.
        /// </summary>
        public enum DeviceEnum
        {
            PROJECTOR_ON = 1,
            PROJECTOR_OFF_PROCESSING = 2,
            PROJECTOR_ON_PROCESSING = 3,
            NETWORK_ERROR = 5,
        }

        /// <summary>
        /// Each source has a fixed index from 0 to 11, so inserting a member in the middle changes
        /// the numbers of every source after it.
        /// </summary>
        public enum InputSource
        {
            HDMI1 = 0,
            HDMI2 = 1,
            HDMI3 = 2,
            HDMI4 = 3,
            VGA = 4,
            BNC = 5,
            USBC = 6,
            DisplayPort = 7,
            HDBaseT = 8,
            SDI = 9,
            USBA = 10,
            Miracast = 11,
        }

        public enum MuteAllAction
        {
            /// <summary>
            /// None is -1 so that "no action" stays outside the 0 and 1 used by the two real
            /// actions.
            /// </summary>
            None = -1,
            MuteAll = 0,
            UnmuteAll = 1,
        }

        public enum TaskType
        {
            /// <summary>
            /// Task kinds start at 1, so a default(TaskType) of 0 matches no named member.
            /// </summary>
            PJConnect = 1,
            PJCommand = 2,
            PJFunction = 3,
            PJReconnect = 4,
        }

        public enum TaskState
        {
            /// <summary>
            /// Task life-cycle steps from Open (0) to Pending (4).
            /// </summary>
            Open = 0,
            Receive = 1,
            Close = 2,
            Idle = 3,
            Pending = 4,
        }

        public enum InputSourceCmdMode
        {
            /// <summary>
            /// With no explicit values, OLD is 0 and NEW is 1.
            /// </summary>
            OLD,
            NEW
        }
    }

    /// <summary>
    /// DeviceVM.Status values as SingletonCmd reads and sets them: after a power-on command the
    /// device shows StandBy (powering on, 3), after a power-off command On (still on, powering
    /// off, 2).
    /// </summary>
    public enum ProjectorState
    {
        /// <summary>
        /// On is 2 and StandBy is 3 here, while PowerStates.On is 3, so these values match
        /// DeviceEnum's status codes and not PowerStates.
        /// </summary>
        Off = 0,
        On = 2,
        StandBy = 3,
        NotConnected = 5,
    }
}
