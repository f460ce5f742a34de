/*
 * Encrypts and decrypts short strings with Windows DPAPI for the current user, using the baseboard
 * serial number read over WMI as extra entropy. A value therefore decrypts only for the same user
 * on a machine that reports the same serial. Output is Base64 text, and either method returns an
 * empty string on any failure instead of throwing.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace dotnet_fbdata
{
    public class DataProtectionHelper
    {
        public static string EncryptData(string data)
        {
            try
            {
                string s = GetBoardSerialNumbers();          
                byte[] additionalEntropy = Encoding.ASCII.GetBytes(s);
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.ASCII.GetBytes(data), additionalEntropy, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                // Any failure returns an empty string, which GetOrCreateAppInstanceId treats as "no
                // stored id".
                return "";
            }
 
        }

        public static string DecryptData(string base64String)
        {
            try
            {
                string s = GetBoardSerialNumbers();
                byte[] additionalEntropy = Encoding.ASCII.GetBytes(s);
                byte[] bytes = System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(base64String), additionalEntropy, DataProtectionScope.CurrentUser);
                // Text goes through ASCII both ways, so non-ASCII characters come back as '?'; the
                // hex ids stored by Program stay intact.
                return Encoding.ASCII.GetString(bytes);
            }
            catch (Exception)
            {
                return "";
            }
 
        }

        private static string GetBoardSerialNumbers()
        {
            string serialMB = "";

            ManagementObjectSearcher mbs = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection mbsList = mbs.Get();
            // When WMI reports several boards the last serial wins; with none, the entropy is an
            // empty byte array.
            foreach (ManagementObject mo in mbsList)
            {
                serialMB = mo.GetPropertyValue("SerialNumber").ToString();            
            }

            return serialMB;
        }        

        
    }
}
