/*
 * Keeps the DPS pairing values only in encrypted form, next to the account name. It converts them
 * to and from AzureClientDpsConnectionInfo through DataProtectionHelper, which encrypts on set and
 * decrypts on every read.
 */
using OMSGateway.Model.Azure;
using lanlaLia.Tool;

namespace OMSGateway.Model.Data
{
    public sealed class UserSettings_Azure
    {
        public string OmscAccountName { get; set; }
        public string EncryptedDpsRegistrationId { get; set; }
        public string EncryptedDpsPrimaryKey { get; set; }
        public string EncryptedDpsScopeId { get; set; }

        public UserSettings_Azure()
        {
            OmscAccountName = string.Empty;
            EncryptedDpsRegistrationId = string.Empty;
            EncryptedDpsPrimaryKey = string.Empty;
            EncryptedDpsScopeId = string.Empty;
        }
        public bool TryGetDpsCI(out AzureClientDpsConnectionInfo val)
        {
            var ci = new AzureClientDpsConnectionInfo
            {
                RegistrationId = DataProtectionHelper.DecryptData(EncryptedDpsRegistrationId),
                PrimaryKey = DataProtectionHelper.DecryptData(EncryptedDpsPrimaryKey),
                ScopeId = DataProtectionHelper.DecryptData(EncryptedDpsScopeId),
            };
            // If any of the three values decrypts to null or empty, the whole set is rejected, so
            // a partial pairing is never returned.
            if(string.IsNullOrEmpty(ci.RegistrationId) ||
                string.IsNullOrEmpty(ci.PrimaryKey) ||
                string.IsNullOrEmpty(ci.ScopeId))
            {
                { val = null; return false; }
            }
            { val = ci; return true; }
        }
        public void SetDpsCI(AzureClientDpsConnectionInfo ci)
        {
            // A null argument clears the stored values instead of encrypting nulls.
            if(ci == null)
            {
                ClearDpsCI();
                return;
            }
            EncryptedDpsRegistrationId = DataProtectionHelper.EncryptData(ci.RegistrationId);
            EncryptedDpsPrimaryKey = DataProtectionHelper.EncryptData(ci.PrimaryKey);
            EncryptedDpsScopeId = DataProtectionHelper.EncryptData(ci.ScopeId);
        }
        public void ClearDpsCI()
        {
            // Clearing stores null, unlike the constructor's empty strings.
            EncryptedDpsRegistrationId = null;
            EncryptedDpsPrimaryKey = null;
            EncryptedDpsScopeId = null;
        }
    }
}
