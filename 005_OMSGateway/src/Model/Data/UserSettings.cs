/*
 * Saved user preferences with constructor defaults: an empty culture tag, the computer's name as
 * gateway name, an interval of 2, both flags off and empty Azure data.
 */
using Mivatix.Utility.Model;
using OMSGateway.View.ViewModel;
using Mivatix.Utility.Model.Utility;

namespace OMSGateway.Model.Data
{
    public sealed class UserSettings
    {
        #region Properties
        public string CultureTag { get; set; }
        public string GatewayName { get; set; }
        public int UpdateInterval { get; set; }
        public bool IsMaintenanceMode { get; set; }
        public bool IsSelectUploadSetup { get; set; }
        public UserSettings_Azure Azure { get; set; }
        #endregion
        #region Init
        public UserSettings()
        {
            CultureTag = string.Empty;
            GatewayName = GetInitGatewayName();
            UpdateInterval = 2;
            IsMaintenanceMode = false;
            IsSelectUploadSetup = false;
            Azure = new UserSettings_Azure();
        }

        public static string GetInitGatewayName()
        {
            var name = System.Windows.Forms.SystemInformation.ComputerName;
            if(string.IsNullOrWhiteSpace(name))
            {
                // Fallback used when the computer name is blank. A gateway GUID starting
                // "3f9a2c1b" gives "Name_3f9a2c". Substring throws if the GUID has fewer than six
                // characters.
                name = $"Name_{GlobalInstance.I.TheRegistryVM.GatewayGuid.Substring(0, 6)}";
            }
            return name;
        }
        #endregion
    }
}
