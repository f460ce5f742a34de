/*
 * Hashes and wraps stored passwords. ToMD5 turns a password into a 32-digit upper-case hex string,
 * and EncryptData/DecryptData wrap that string with Windows DPAPI for the current user, using the
 * motherboard serial number as extra entropy. Only the same Windows user on a machine reporting
 * the same serial can unwrap it, and both wrap methods turn any failure into an empty string
 * instead of throwing.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Description: 此檔案主要處理使用者的相關的加解密
    /// </summary>
    public class DataProtectionHelper 
    {
        /// <summary>
        /// Description: 等到ASP.NET Core上次後，較不建議使用，但此功能僅限少許使用，因此可以繼續
        /// <para>Reference: https://learn.microsoft.com/zh-tw/aspnet/core/security/data-protection/consumer-apis/password-hashing?view=aspnetcore-6.0</para>
        /// </summary>
        /// <param name="data">要進行加密的字串</param>
        /// <returns></returns>
        public static string EncryptData(string data)
        {
            try
            {
                // Protect and Unprotect need identical entropy, so a changed or unreadable board
                // serial makes earlier data undecryptable.
                string rootString = GetBoardSerialNumbers();
                byte[] rootByte = Encoding.ASCII.GetBytes(rootString);
                byte[] textByte = Encoding.UTF8.GetBytes(data);
                byte[] encryptByte = ProtectedData.Protect(textByte, rootByte, DataProtectionScope.CurrentUser);
                // Base64 lets the encrypted bytes sit in the JSON file as text.
                string encryptString = Convert.ToBase64String(encryptByte);
                return encryptString;
            }
            catch (Exception)
            {               
                return "";
            }
        }
        /// <summary>
        /// Description: 等到ASP.NET Core上次後，較不建議使用，但此功能僅限少許使用，因此可以繼續
        /// <para>Reference: https://learn.microsoft.com/zh-tw/aspnet/core/security/data-protection/consumer-apis/password-hashing?view=aspnetcore-6.0</para>
        /// </summary>
        /// <param name="base64String">要進行解密的字串</param>
        /// <returns></returns>
        public static string DecryptData(string base64String)
        {
            try
            {
                string rootString = GetBoardSerialNumbers();
                byte[] rootByte = Encoding.ASCII.GetBytes(rootString);
                byte[] encryptByte = Convert.FromBase64String(base64String);
                byte[] textByte = ProtectedData.Unprotect(encryptByte, rootByte, DataProtectionScope.CurrentUser);
                string textString = Encoding.UTF8.GetString(textByte);
                return textString;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 將字串轉換靠MD5雜湊的字串
        /// </summary>
        /// <param name="str">需被雜湊的字串</param>
        /// <param name="enc">Unicode (16 位字碼單位) 格式</param>
        /// <returns>被雜湊後的字串</returns>
        public static string ToMD5(string str, Encoding enc = null)
        {
            if (enc == null)
            {
                // By default the hash is taken over UTF-16LE bytes, so the same text hashes
                // differently than under UTF-8, and stored hashes depend on this default.
                enc = Encoding.Unicode;
            }
            using (MD5 md5 = MD5.Create())
            {
                byte[] hashValue_byte = enc.GetBytes(str);
                byte[] hashValue = md5.ComputeHash(hashValue_byte);
                //字串轉大寫
                string hashValue_string = BitConverter.ToString(hashValue).Replace("-", string.Empty).ToUpper();
                // With the dashes removed, 16 bytes become 32 hex digits, the form Save's pattern
                // recognises.
                return hashValue_string;
            }       
        }

        /// <summary>
        /// Runs a WMI query on Win32_BaseBoard. With several boards the last serial wins, and with
        /// none the result is empty.
        /// </summary>
        private static string GetBoardSerialNumbers()
        {
            string result = "";
            string sql = "SELECT * FROM Win32_BaseBoard";
            ManagementObjectSearcher query = new ManagementObjectSearcher(sql);
            foreach (ManagementObject mboMgmtObj in query.Get())
            {
                result = mboMgmtObj.GetPropertyValue("SerialNumber").ToString();
            }
            return result;
        }
        
    }
}
