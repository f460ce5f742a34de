using System;
using System.Diagnostics;
using System.IO;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Finds and starts the companion program Visual Suite. The two programs tell each other where
    /// they are installed through values under RegistryHelper.REG_Key_Base.
    /// </summary>
    public static class VisualSuiteManager
    {
        public const string REG_Name_OMSLExecutePath = "OMSL_ExecutePath";
        public const string REG_Name_VSExecutePath = "VS_ExecutePath";

        public static void SetOMSLExecutePathToRegistry(string path)
        {
            RegistryHelper.SetRegistryValue(REG_Name_OMSLExecutePath, path);
        }

        /// <summary>
        /// An empty path means the path Visual Suite registered.
        /// </summary>
        public static bool IsVsExecuteFileExist(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = RegistryHelper.GetRegistryValue(REG_Name_VSExecutePath, true);
            }
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        public static void ExecuteVisualSuite()
        {
            string path = RegistryHelper.GetRegistryValue(REG_Name_VSExecutePath, true);
            if (!IsVsExecuteFileExist(path))
            {
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(path) { WorkingDirectory = Path.GetDirectoryName(path) });
            }
            catch (Exception)
            {
            }
        }
    }
}
