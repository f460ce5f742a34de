/*
 * Base row model for grid items holding name, status and IP, each raising a change notification
 * only when the new value differs from the stored one.
 */
using Mivatix.Utility.Model.Gateway;
using Mivatix.Utility.View.ViewModel;
using System.Windows;
using OMSGateway.Model.Data;
using static OMSGateway.View.ViewModel.GridItemVM_Device;
using System.Windows.Controls;

namespace OMSGateway.View.ViewModel
{
    public class SubGridItemVM : BaseVM
    {
        /// <summary>
        /// Assigns through the setters, so notifications fire during construction, before any
        /// binding can listen.
        /// </summary>
        public SubGridItemVM(
            string name,
            GatewayDeviceStatusType status,
            string ip)
        {
            Name = name;
            Status = status;
            IP = ip;
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set
            {
                // Strings compare by value, so reassigning equal text raises nothing; the same
                // guard applies to Status and IP.
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChange(nameof(Name));
                }
            }
        }

        private GatewayDeviceStatusType _Status;
        public GatewayDeviceStatusType Status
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
    }
}
