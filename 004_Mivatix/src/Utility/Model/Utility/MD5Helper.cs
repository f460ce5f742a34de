/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the digest as text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Mivatix.Utility.Model.Utility
{
    public class MD5Helper
    {
        /// <summary>
        /// Create hash string from string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string Create(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                // BitConverter.ToString renders the 16 digest bytes as uppercase hex pairs joined
                // by hyphens, 47 characters in all.
                byte[] bInputMsg = Encoding.UTF8.GetBytes(input);

                // 計算雜湊值
                string rtn = BitConverter.ToString(md5Hash.ComputeHash(bInputMsg));

                // 產生文字
                return rtn;
            }
        }
    }
}
