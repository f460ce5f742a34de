/*
 * Holds the users and devices counts that an OMSC company overview reply carries under
 * successData, read with Newtonsoft.Json, and formats both classes for logging.
 */
using Newtonsoft.Json;
using System;

namespace OMSGateway.Model.OMSC
{ 
    public class CompanyOverviewData
    {
        [JsonProperty("users")]
        public int Users { get; set; }

        [JsonProperty("devices")]
        public int Devices { get; set; }

        public override string ToString()
        {
            return String.Format("Users:{0}, Devices:{1}", Users, Devices);
        }
    }

    public class CompanyOverviewInfo : OmscResponseBase
    {
        [JsonProperty("successData")]
        public CompanyOverviewData SuccessData { get; set; }

        public override string ToString()
        {
            // A missing SuccessData prints as an empty field, since String.Format renders null
            // arguments as empty strings.
            return String.Format("IsSuccess:{0}, {1}", this.isSuccess, SuccessData);
        }
    }
}
