/*
 * Models custom command lists. Each entry has a name and a command string. A get response extends
 * OmscResponseBase and groups two separate lists, ochubData and gatewayData, each with its own
 * updatedTime. A set request carries a Type string and a flat list.
 */
using System.Collections.Generic;

namespace lanlaLia.OMSC
{
    public class OmscCustomCommandModel
    {
        public OmscCustomCommandModel() { }

        public string name { get; set; }

        public string command { get; set; }
    }

    public class OmscGetCustomCommandListData
    {
        public OmscGetCustomCommandListData() { }

        public OmscGetCustomCommandListModel ochubData { get; set; }

        public OmscGetCustomCommandListModel gatewayData { get; set; }
    }

    public class OmscGetCustomCommandListInfo : OmscResponseBase
    {
        public OmscGetCustomCommandListInfo() { }

        public OmscGetCustomCommandListData successData { get; set; }
    }

    public class OmscGetCustomCommandListModel
    {
        public OmscGetCustomCommandListModel() { }

        public List<OmscCustomCommandModel> customCommandList { get; set; }

        public System.DateTime updatedTime { get; set; }
    }

    public class OmscSetCustomCommandListInfo
    {
        public OmscSetCustomCommandListInfo()
        {
            // Starts with an empty list, so callers can add entries without a null check.
            Data = new List<OmscCustomCommandModel>();
        }

        public string Type { get; set; }

        public List<OmscCustomCommandModel> Data { get; set; }
    }
}
