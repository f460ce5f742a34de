/*
 * Keeps a role in two linked forms: a role name string and an integer role id, with -1 meaning
 * unknown. Each update method sets one form and derives the other. GetRoleType turns the id into
 * an OMSCUserRoles value. The string and int constructors only run the matching update method, so
 * oamAccountId stays null there, while the parameterless constructor sets empty strings and -1.
 */
using System;

namespace lanlaLia.OAM
{
    public class UserRoleIDData
    {
        public UserRoleIDData() {
            oamAccountId = String.Empty;
            oamRoleName = String.Empty;
            omsRoleId = -1;
        }

        public UserRoleIDData(string oamRoleName)
        {
            UpdateByOamRoleName(oamRoleName);
        }

        public UserRoleIDData(int omscRoleID)
        {
            UpdateByOmscRoleID(omscRoleID);
        }

        public string oamAccountId { get; set; }

        public int omsRoleId { get; set; }

        public string oamRoleName { get; set; }

        /// <summary>
        /// Matches the name case-insensitively. "owner" and "admin" both give 2, and "powerUser"
        /// and "power_user" both give 3. The name is stored as passed, so "Power_User" keeps its
        /// casing while omsRoleId becomes 3. An unknown name resets both fields and returns false.
        /// </summary>
        public bool UpdateByOamRoleName(string name)
        {
            oamRoleName = name;
            if (String.Equals(name, "admin", StringComparison.InvariantCultureIgnoreCase))
            {
                omsRoleId = 2;
            }
            else if (String.Equals(name, "powerUser", StringComparison.InvariantCultureIgnoreCase))
            {
                omsRoleId = 3;
            }
            else if (String.Equals(name, "power_user", StringComparison.InvariantCultureIgnoreCase))
            {
                omsRoleId = 3;
            }
            else if (String.Equals(name, "user", StringComparison.InvariantCultureIgnoreCase))
            {
                omsRoleId = 4;
            }
            else if (String.Equals(name, "owner", StringComparison.InvariantCultureIgnoreCase))
            {
                omsRoleId = 2;
            }
            else
            {
                omsRoleId = -1;
                oamRoleName = string.Empty;
                return false;
            }
            return true; 
        }

        /// <summary>
        /// Reverses UpdateByOamRoleName using the canonical spellings, so "powerUser" becomes 3 and
        /// then "power_user". Id 1 is accepted but leaves oamRoleName unchanged. An unknown id sets
        /// omsRoleId to -1 and returns false, but the old name remains.
        /// </summary>
        public bool UpdateByOmscRoleID(int omscRoleID)
        {
            bool bParseOK = true;
            omsRoleId = omscRoleID;
            switch (omscRoleID)
            {
                case 1:
                    break;
                case 2:
                    oamRoleName = "admin";
                    break;
                case 3:
                    oamRoleName = "power_user";
                    break;
                case 4:
                    oamRoleName = "user";
                    break;
                default:
                    omsRoleId = -1;
                    bParseOK = false;
                    break;
            }
            return bParseOK;
        }

        /// <summary>
        /// Ids 1 to 4 map to the four roles, and anything else, including -1, gives None.
        /// </summary>
        public OMSCUserRoles GetRoleType()
        {
            OMSCUserRoles outRole = OMSCUserRoles.None;
            switch (omsRoleId)
            {
                case 1:
                    outRole = OMSCUserRoles.OptSysUsr;
                    break;
                case 2:
                    outRole = OMSCUserRoles.CAdmin;
                    break;
                case 3:
                    outRole = OMSCUserRoles.CPowerUser;
                    break;
                case 4:
                    outRole = OMSCUserRoles.CUser;
                    break;
                default:
                    outRole = OMSCUserRoles.None;
                    break;
            }
            return outRole;
        }
    }
}
