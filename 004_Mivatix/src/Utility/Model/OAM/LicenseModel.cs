/*
 * Plain property bags describing a license: LicenseInfo wraps a version and a LicenseData, which
 * holds the plan, role, limits, dates, per-role user counts and a storage limit.
 */
namespace Mivatix.Utility.Model.OAM
{
    public class LicenseInfo
    {
        /// <summary>
        /// The constructors create the nested objects, so data, users and storage start non-null
        /// even if never assigned.
        /// </summary>
        public LicenseInfo()
        {
            data = new LicenseData();
        }

        public LicenseData data { get; set; }
        public string version { get; set; }
    }

    public class LicenseData
    {
        public LicenseData()
        {
            users = new LicenseUsers();
            storage = new LicenseStorage();
        }

        public string organizationName { get; set; }
        public string plan { get; set; }
        public string planDesc { get; set; }
        public string role { get; set; }
        public bool autoRenew { get; set; }
        public LicenseUsers users { get; set; }
        public LicenseStorage storage { get; set; }
        public int userLimit { get; set; }
        public int deviceLimit { get; set; }
        /// <summary>
        /// Dates are kept as strings; nothing here parses or checks them.
        /// </summary>
        public string expiryDate { get; set; }
        public string startDate { get; set; }
    }

    public class LicenseStorage
    {
        public LicenseStorage()
        {
        }

        public string limit { get; set; }
    }

    public class LicenseUsers
    {
        public LicenseUsers()
        {
        }

        public int admin { get; set; }
        public int power { get; set; }
        public int user { get; set; }
    }
}
