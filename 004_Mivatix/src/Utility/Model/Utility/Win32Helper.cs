using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Mivatix.Utility.Model.Utility
{
    /// <summary>
    /// Windows facts read from the registry: the product name and build for analytics, and the last
    /// write time of the suite's own key.
    /// </summary>
    public static class Win32Helper
    {
        private const string REG_Key_CurrentVersion = "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion";
        private const string REG_Key_Base = "SOFTWARE\\Mivatix";

        #region Win32
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegQueryInfoKey(SafeRegistryHandle hKey, IntPtr lpClass, IntPtr lpcchClass, IntPtr lpReserved,
            IntPtr lpcSubKeys, IntPtr lpcbMaxSubKeyLen, IntPtr lpcbMaxClassLen, IntPtr lpcValues,
            IntPtr lpcbMaxValueNameLen, IntPtr lpcbMaxValueLen, IntPtr lpcbSecurityDescriptor, out long lpftLastWriteTime);
        #endregion

        /// <summary>
        /// For example "Windows 10 Pro"; "" when it cannot be read.
        /// </summary>
        public static string GetWindowsProductName()
        {
            return GetCurrentVersionValue("ProductName");
        }

        /// <summary>
        /// For example "19045"; "" when it cannot be read.
        /// </summary>
        public static string GetWindowsBuildNumber()
        {
            return GetCurrentVersionValue("CurrentBuildNumber");
        }

        /// <summary>
        /// Last write time (local) of HKCU\SOFTWARE\Mivatix; DateTime.MinValue when the key is
        /// missing or cannot be queried.
        /// </summary>
        public static DateTime GetRegistryKeyLastWritTime()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(REG_Key_Base))
                {
                    if (key == null)
                        return DateTime.MinValue;

                    if (RegQueryInfoKey(key.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
                        IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out long fileTime) != 0)
                        return DateTime.MinValue;

                    return DateTime.FromFileTime(fileTime);
                }
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
        }

        private static string GetCurrentVersionValue(string name)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(REG_Key_CurrentVersion))
                {
                    return key?.GetValue(name)?.ToString() ?? "";
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
