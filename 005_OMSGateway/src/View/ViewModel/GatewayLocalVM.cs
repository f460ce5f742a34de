/*
 * Holds a local gateway's IP, status and last info time for binding, raising change notifications
 * only when a value actually changes. It also maps the local status onto the device status type
 * shown in the grid.
 */
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.View.ViewModel;

namespace OMSGateway.View.ViewModel
{
    public class GatewayLocalVM : BaseVM
    {
        private string _IP;
        public string IP
        {
            get => _IP;
            set
            {
                if (_IP != value)
                {
                    _IP = value;
                    OnPropertyChange(nameof(IP));
                }
            }
        }

        private GatewayLocalStatus _Status;
        public GatewayLocalStatus Status
        {
            get => _Status;
            set
            {
                if (_Status != value)
                {
                    _Status = value;
                    OnPropertyChange(nameof(Status));
                }
            }
        }

        private string _LastInfoTime;
        public string LastInfoTime
        {
            get => _LastInfoTime;
            set
            {
                if (_LastInfoTime != value)
                {
                    _LastInfoTime = value;
                    OnPropertyChange(nameof(LastInfoTime));
                }
            }
        }

        public GatewayLocalVM(string iP, GatewayLocalStatus status, string lastInfoTime)
        {
            // Assigning through the setters raises notifications even during construction.
            IP = iP;
            Status = status;
            LastInfoTime = lastInfoTime;
        }

        /// <summary>
        /// Idle and Connected both count as Using, and Disconnected as NoSignal; every other status
        /// falls to NA.
        /// </summary>
        public GatewayDeviceStatusType ConvertStatus()
        {
            switch (Status)
            {
                case GatewayLocalStatus.Idle:
                case GatewayLocalStatus.Connected:
                    return GatewayDeviceStatusType.Using;

                case GatewayLocalStatus.Disconnected:
                    return GatewayDeviceStatusType.NoSignal;

                default:
                    return GatewayDeviceStatusType.NA;
            }
        }

        /// <summary>
        /// Plain ordinal string equality with no trimming or normalising; two null IPs compare as
        /// equal.
        /// </summary>
        public bool IsSameIP(string ip)
        {
            return IP == ip;
        }        
        
        /// <summary>
        /// Reads vm.IP directly, so a null vm throws.
        /// </summary>
        public bool IsSameIP(GatewayLocalVM vm)
        {
            return IP == vm.IP;
        }

    }
}
