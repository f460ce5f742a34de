namespace lanlaLia.Interface
{
    public sealed class StateEnum
    {
        public enum PowerStates
        {
            Off = 0,
            Cooling = 1,
            WarmingUp = 2,
            On = 3
        }

        public enum MuteStates
        {
            AmuteOn = 0,
            AmuteOff = 1,
            AVmuteOn = 2,
            AVmuteOff = 3,
        }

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
            None = -1,
            MuteAll = 0,
            UnmuteAll = 1,
        }

        public enum TaskType
        {
            PJConnect = 1,
            PJCommand = 2,
            PJFunction = 3,
            PJReconnect = 4,
        }

        public enum TaskState
        {
            Open = 0,
            Receive = 1,
            Close = 2,
            Idle = 3,
            Pending = 4,
        }

        public enum InputSourceCmdMode
        {
            OLD,
            NEW
        }
    }
}
