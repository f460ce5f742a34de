using lanlaLia.Tool;

namespace OMSGateway.Model.SharedTools
{
    /// <summary>
    /// Named registry values under HKCU (and optionally HKLM), read and written through lanlaLia's
    /// RegistryHelper, whose base key is the same SOFTWARE\Mivatix as GlobalVariable.REG_Key_Base.
    /// </summary>
    internal static class RegistryHelper_N
    {
        /// <summary>
        /// False when the value is missing or empty.
        /// </summary>
        internal static bool TryGetRegistryValue(string key, string name, out string value, bool isIncludeLocalMachine)
        {
            value = RegistryHelper.GetRegistryValue(name, isIncludeLocalMachine);
            return !string.IsNullOrEmpty(value);
        }

        internal static void SetRegistryValue(string key, string name, string value, bool isIncludeLocalMachine)
        {
            RegistryHelper.SetRegistryValue(name, value, isIncludeLocalMachine);
        }
    }
}
