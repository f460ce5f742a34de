/*
 * String helpers for keyed hashing and for reversible AES encryption of text with a passphrase.
 * Encrypt and decrypt derive the same key and IV from the passphrase alone, so text from
 * EncryptDataWithAes is recovered by DecryptDataWithAes given the same passphrase. The ciphertext
 * travels as a hex string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace OMSGateway.Model.Utility
{
    internal static class CryptographyUtility
    {
        /// <summary>
        /// Returns the HMAC-SHA256 of the UTF-8 message under the UTF-8 key as 64 lowercase hex
        /// characters with no separators.
        /// </summary>
        internal static string HashByHMACSHA256(string message, string key)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] keyByte = encoding.GetBytes(key);
            byte[] messageBytes = encoding.GetBytes(message);
            using (HMACSHA256 hmacsha256 = new HMACSHA256(keyByte))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                return BitConverter.ToString(hashmessage).Replace("-", "").ToLower(); // Convert to hex string
            }
        }
        /// <summary>
        /// For Cmd Args of Installer
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="encryptKey"></param>
        /// <returns></returns>
        internal static string EncryptDataWithAes(string plainText, string encryptKey)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                using (MD5 md5Hash = MD5.Create())
                {
                    using (Aes aesAlg = Aes.Create())
                    {
                        // These print the algorithm's default settings to the console. KeySize is
                        // read before the 32-byte key is assigned.
                        Console.WriteLine($"Aes Cipher Mode : {aesAlg.Mode}");
                        Console.WriteLine($"Aes Padding Mode: {aesAlg.Padding}");
                        Console.WriteLine($"Aes Key Size : {aesAlg.KeySize}");
                        Console.WriteLine($"Aes Block Size : {aesAlg.BlockSize}");
                        //Use sha256 to create AES key
                        byte[] keyBytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(encryptKey));
                        //To decrypt, the IV will be generate by this method
                        byte[] iVBytes = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(encryptKey));

                        // SHA-256 gives 32 bytes, which selects AES-256; MD5 gives 16 bytes,
                        // matching the 128-bit block the IV needs. Both depend only on encryptKey,
                        // so the same passphrase and text always give the same output.
                        aesAlg.Key = keyBytes;
                        aesAlg.IV = iVBytes;
                        ICryptoTransform encryptor = aesAlg.CreateEncryptor();

                        byte[] encrypted;
                        using (MemoryStream msEncrypt = new MemoryStream())
                        {
                            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                            {

                                // StreamWriter writes the text as UTF-8. Disposing it also
                                // disposes the CryptoStream, which writes the final padded block.
                                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                                {
                                    swEncrypt.Write(plainText);
                                }

                                // Read only after the writer is disposed, so the padding block is
                                // included. MemoryStream.ToArray still works on a closed stream.
                                encrypted = msEncrypt.ToArray();
                            }
                        }
                        // Output is uppercase hex, two characters per byte; for example, bytes
                        // 0x4F 0x2A give "4F2A".
                        return BitConverter.ToString(encrypted).Replace("-", string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// For Cmd Args of Installer, the last of sdk
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="encryptKey"></param>
        /// <returns></returns>
        internal static string DecryptDataWithAes(string cipherText, string encryptKey)
        {
            string tempForByte = "";
            // Rebuilds the dashed form BitConverter uses: "4F2A" becomes "4F-2A-", then the
            // trailing dash is cut. An odd-length input throws on cipherText[i + 1], and an empty
            // one throws in Substring.
            for (int i = 0; i < cipherText.Length; i = i + 2) //每次i加兩個字元
            {
                tempForByte = tempForByte + cipherText[i] + cipherText[i + 1] + "-"; //兩個訊源合併 e.g "4F" ,不過他們還是單獨一個String             
            }
            tempForByte = tempForByte.Substring(0, tempForByte.Length - 1); // 去掉結尾的'-'字元。     

            // Convert.ToByte with base 16 accepts upper- or lowercase hex, so either case of the
            // encrypted text parses.
            byte[] tempByteGroup = Array.ConvertAll(tempForByte.Split('-'), s => Convert.ToByte(s, 16));

            using (Aes aesAlg = Aes.Create())
            {
                MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();//md5 provider
                SHA256CryptoServiceProvider sha256CSP = new SHA256CryptoServiceProvider();
                //Use sha256 to create AES key
                byte[] keyBytes = sha256CSP.ComputeHash(Encoding.UTF8.GetBytes(encryptKey));
                //To decrypt, the IV will be generate by this method
                byte[] iVBytes = md5CSP.ComputeHash(Encoding.UTF8.GetBytes(encryptKey));

                // Same derivation as in EncryptDataWithAes, so encryptKey must match the
                // passphrase used to encrypt.
                aesAlg.Key = keyBytes;
                aesAlg.IV = iVBytes;
                ICryptoTransform decryptor = aesAlg.CreateDecryptor();

                using (MemoryStream msDecrypt = new MemoryStream(tempByteGroup))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // StreamReader decodes as UTF-8 by default, matching the StreamWriter
                            // used when encrypting.
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
