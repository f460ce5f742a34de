/*
 * Holds license details wrapped in a data-plus-version object. Dates stay as unparsed strings, and
 * the storage limit is a string as well. Per-role user counts and the storage limit sit in their
 * own nested classes.
 */
using System;

namespace lanlaLia.OAM
{
    public class LicenseData
    {
        public string organizationName { get; set; }
        public string plan { get; set; }
        public string planDesc { get; set; }
        public string role { get; set; }
        public bool autoRenew { get; set; }
        public LicenseUsers users { get; set; }
        public LicenseStorage storage { get; set; }
        public int userLimit { get; set; }
        public int deviceLimit { get; set; }
        public string expiryDate { get; set; }
        public string startDate { get; set; }
        /// <summary>
        /// Nullable, so an unset state can be told apart from an explicit false.
        /// </summary>
        public Nullable<bool> isActive { get; set; }
    }

    public class LicenseStorage
    {
        public string limit { get; set; }
    }

    public class LicenseUsers
    {
        public int admin { get; set; }
        public int power { get; set; }
        public int user { get; set; }
    }

    public class LicenseInfo
    {
        public LicenseData data { get; set; }
        public string version { get; set; }
    }
}
