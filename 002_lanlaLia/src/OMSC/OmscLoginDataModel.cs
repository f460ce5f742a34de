/*
 * Holds the login payload: a token, a completion flag and identifiers. Both role ids are strings
 * here, not integers.
 */
namespace lanlaLia.OMSC
{
    public class OmscLoginDataModel
    {
        public OmscLoginDataModel() { }

        public string token { get; set; }

        public bool isCompletedAccountInfo { get; set; }

        public string omsId { get; set; }

        public string omsRoleId { get; set; }

        public string oamRoleId { get; set; }
    }
}
