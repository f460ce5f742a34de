using lanlaLia.Common;
using System.Collections.ObjectModel;
using System.Linq;

namespace lanlaLia.ViewModel
{
    /// <summary>
    /// Data context of ViosoView: the VIOSO devices of the device list.
    /// </summary>
    public class ViosoViewDataContextVM : ViewModelBase
    {
        public MainVM ParentVM { get; set; }

        public ObservableCollection<DeviceVM> DeviceColle
        {
            get
            {
                return new ObservableCollection<DeviceVM>(ParentVM?.ProjectorList.Where(x => x.IsUseViosoProtocol) ?? Enumerable.Empty<DeviceVM>());
            }
        }
    }
}
