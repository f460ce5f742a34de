/*
 * Holds a list of DeviceModel entries, created empty by the constructor so it starts non-null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace lanlaLia.Model
{
    public class ViosoConfigModel
    {
        public ViosoConfigModel()
        {
            DeviceList = new List<DeviceModel>();
        }
        public List<DeviceModel> DeviceList { set; get; }
    }
}
