/*
 * Reads and writes string values under REG_Key_Base and turns a Run entry on or off, using both
 * the 32-bit and 64-bit registry views so the value is found from either. Setters write to the
 * current user and, when asked, to the local machine. The getter checks the local machine first
 * when asked, then the current user, and returns the first non-empty value. Registry errors are
 * caught and dropped, so a failure shows only as an unchanged value or an empty string.
 */
using Microsoft.Win32;
using System;

namespace lanlaLia.Tool
{
    public class RegistryHelper
    {
        // 搜尋用, 用這個Key底下的值來標示或更改狀態
        public const string REG_Key_Base                 = @"SOFTWARE\Mivatix";

        // Registry Set
        public static void SetRegistryValue(string key, string value, bool isIncludeLocalMachine = false) 
        {
            // Writes up to four copies: local machine 32 and 64 when requested, then current user
            // 32 and 64. A failed local-machine write, for example without administrative rights,
            // does not stop the current-user writes.
            if (isIncludeLocalMachine)
            {
                SetRegistryValueCore(key, value, RegistryHive.LocalMachine, RegistryView.Registry32);
                SetRegistryValueCore(key, value, RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            
            SetRegistryValueCore(key, value, RegistryHive.CurrentUser, RegistryView.Registry32);
            SetRegistryValueCore(key, value, RegistryHive.CurrentUser, RegistryView.Registry64);
        }
        
        /// <summary>
        /// CreateSubKey opens the base key, or creates it if it is missing, so the first write
        /// needs no setup.
        /// </summary>
        public static void SetRegistryValueCore(string key, string value, RegistryHive hive, RegistryView view) 
        {
            try
            {
                RegistryKey Baseregkey = RegistryKey.OpenBaseKey(hive, view);
                RegistryKey regkey = Baseregkey.CreateSubKey(REG_Key_Base);
                if (regkey != null)
                {
                    regkey.SetValue(key, value);
                    regkey.Close();
                }
                Baseregkey.Close();
            }
            catch (Exception)
            {
            }
        }

        // Registry Get
        public static string GetRegistryValue(string key, bool isIncludeLocalMachine = false) 
        {
            // The lookup order is fixed: local machine 32-bit, local machine 64-bit, current user
            // 32-bit, current user 64-bit. A stored empty string is treated like a missing value,
            // and the search continues.
            var path = "";

            if (isIncludeLocalMachine)
            {
                path = GetRegistryValueCore(key, RegistryHive.LocalMachine, RegistryView.Registry32);
                if (path != "") return path;
                path = GetRegistryValueCore(key, RegistryHive.LocalMachine, RegistryView.Registry64);
                if (path != "") return path;
            }

            path = GetRegistryValueCore(key, RegistryHive.CurrentUser, RegistryView.Registry32);
            if (path != "") return path;
            path = GetRegistryValueCore(key, RegistryHive.CurrentUser, RegistryView.Registry64);
            if (path != "") return path;
            return path;
        }

        /// <summary>
        /// A missing key or value yields "", because Convert.ToString(null) returns an empty
        /// string; any exception also yields "".
        /// </summary>
        private static string GetRegistryValueCore(string key, RegistryHive hive, RegistryView view) 
        {
            string registValue = "";
            try
            {
                RegistryKey Baseregkey = RegistryKey.OpenBaseKey(hive, view);
                RegistryKey regkey = Baseregkey.OpenSubKey(REG_Key_Base);
                if (regkey != null)
                {
                    registValue = Convert.ToString(regkey.GetValue(key));
                    regkey.Close();
                }
                Baseregkey.Close();
            }
            catch (Exception)
            {
            }
            return registValue;
        }

        // RUN STARTUP for OMS self
        public static void SetRunStartup(string appName, string filePath, bool isEnable)
        {
            // based on user..
            SetRunStartupCore(appName, filePath, isEnable, RegistryHive.CurrentUser, RegistryView.Registry32);
            SetRunStartupCore(appName, filePath, isEnable, RegistryHive.CurrentUser, RegistryView.Registry64);
        }

        /// <summary>
        /// Enabling sets appName to filePath under the Run key, creating the key if needed.
        /// Disabling deletes appName; when no such value exists, DeleteValue throws and the catch
        /// leaves the registry unchanged.
        /// </summary>
        private static void SetRunStartupCore(string appName, string filePath, bool isEnable, RegistryHive hive, RegistryView view)
        {
            try
            {
                RegistryKey Baseregkey = RegistryKey.OpenBaseKey(hive, view);
                RegistryKey regkey = Baseregkey.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                if (regkey != null)
                {
                    if (isEnable)
                        regkey.SetValue(appName, filePath, RegistryValueKind.String);
                    else
                        regkey.DeleteValue(appName);

                    regkey.Close();
                }
                Baseregkey.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
