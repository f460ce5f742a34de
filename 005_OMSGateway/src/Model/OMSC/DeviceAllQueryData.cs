/*
 * Models a paged device query result: a total count, the highest page index and the devices on
 * that page, each with its ids, sn, type, origin, gateway id, and creator, modifier and timestamp
 * fields.
 */
using System;
using System.Collections.Generic;

namespace OMSGateway.Model.OMSC
{
    public class DeviceAllQueryData
    {
        public DeviceAllQueryData()
        {
            // Starting with an empty list lets callers enumerate data even when no device list was
            // ever assigned.
            data = new List<DeviceQueryData>();
        }
        public int totalCount { get; set; }
        public int maxPageIndex { get; set; }
        public List<DeviceQueryData> data { get; set; }
        public override string ToString()
        {
            return String.Format("TotalCount:{0}", totalCount);
        }
    }

    public class DeviceQueryData
    {
        public DeviceQueryData()
        {
            // Both timestamps stay at DateTime.MinValue unless a value is assigned.
            createdTime = DateTime.MinValue;
            modifiedTime = DateTime.MinValue;
        }
        public string name { get; set; }
        public string id { get; set; }
        public string sn { get; set; }
        public string type { get; set; }
        public string description { get; set; }
        public string creatorId { get; set; }
        public string modifierId { get; set; }
        public DateTime createdTime { get; set; }
        public DateTime modifiedTime { get; set; }
        public string creatorOAMId { get; set; }
        public string modifierOAMId { get; set; }
        public string addFrom { get; set; }
        public string gatewayId { get; set; }

        public override string ToString()
        {
            return "Name:" + name + ", SN:" + sn + ", Type:" + type;
        }
    }
}
