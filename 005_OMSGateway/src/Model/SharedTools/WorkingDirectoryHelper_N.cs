using System;
using System.IO;

namespace OMSGateway.Model.SharedTools
{
    /// <summary>
    /// Makes the gateway's working directory the current directory: the folder stored in the
    /// registry value, or, when none is stored, a folder under the user's local application data,
    /// which is then stored.
    /// </summary>
    internal static class WorkingDirectoryHelper_N
    {
        internal static bool SetWorkingDirectory(Action<string> log, string regKey, string regName, out string path)
        {
            try
            {
                if (!RegistryHelper_N.TryGetRegistryValue(regKey, regName, out path, false))
                {
                    path = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        GlobalVariable.RootFolderName, GlobalVariable.RootLeafFolderName);
                    RegistryHelper_N.SetRegistryValue(regKey, regName, path, false);
                }

                Directory.CreateDirectory(path);
                Directory.SetCurrentDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                log?.Invoke($"{nameof(SetWorkingDirectory)}: {ex}");
                path = string.Empty;
                return false;
            }
        }
    }
}
