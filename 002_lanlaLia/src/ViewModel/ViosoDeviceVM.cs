using lanlaLia.Model;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// A VIOSO AnyStation device: a DeviceVM found by the VIOSO search (AddViosoDeviceVM).
    /// </summary>
    public class ViosoDeviceVM : DeviceVM
    {
        public ViosoDeviceVM(DeviceModel model) : base(model)
        {
        }

        /// <summary>
        /// Adds a MAC address that is not listed yet; empty ones are ignored.
        /// </summary>
        public void InsertMacAddressList(string macAddress)
        {
            if (string.IsNullOrEmpty(macAddress) || MacAddressList.Contains(macAddress))
                return;
            MacAddressList.Add(macAddress);
            RaisePropertyChanged("MacAddressText");
        }
    }
}
