/*
 * Reads the current Windows identity's name and strips a leading domain part.
 */
using System;
using System.Security.Principal;

namespace Mivatix.Utility.Model.Utility
{
    public static class UserNameHelper
    {
        public static bool TryGetUserName(out string name)
        {
            var sid = WindowsIdentity.GetCurrent();

            if (sid.Name == null)
            {
                name = null;
                return false;
            }

            var splitter = "\\";

            if (sid.Name.Contains(splitter))
            {
                var tmpName = sid.Name.Split(new string[] { splitter }, StringSplitOptions.None);
                name = tmpName[1];
                return true;
            }
            else
            {
                name = sid.Name;
                return true;
            }
        }
    }
}
