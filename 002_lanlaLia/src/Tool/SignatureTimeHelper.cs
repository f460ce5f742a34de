/*
 * Reads when a signed file's Authenticode signature was timestamped and returns it as UTC, or null
 * when no time can be found. The public entry point asks crypt32 for the file's embedded PKCS#7
 * bytes, decodes them with SignedCms, and checks the first signer's counter-signers before any RFC
 * 3161 tokens in its unsigned attributes. A token's genTime is found by a small DER header reader
 * and a GeneralizedTime parser. All members are static and share no mutable state.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace lanlaLia.Tool
{
    /// <summary>
    /// Description: 讀取 Authenticode 簽章檔案中的簽署時間/時間戳記；取不到任何可用時間時從不丟例外。
    ///      依序嘗試：CERT_QUERY_OBJECT_FILE 取出內嵌 PKCS#7 → CounterSigner 的 PKCS#9 signingTime 屬性 →
    ///      RFC 3161 timeStampToken (1.3.6.1.4.1.311.3.3.1) 的 GeneralizedTime。
    /// </summary>
    public static class SignatureTimeHelper
    {
        private const string OID_SigningTime = "1.2.840.113549.1.9.5";          // PKCS#9 signingTime
        private const string OID_Rfc3161Timestamp = "1.3.6.1.4.1.311.3.3.1";    // 時間戳記签章 (RFC 3161)
        private const byte Asn1Tag_Sequence = 0x30;
        private const byte Asn1Tag_GeneralizedTime = 0x18;

        #region WinTrust 相關

        private const int CERT_QUERY_OBJECT_FILE = 0x00000001;
        private const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED = 0x00000400;
        private const int CERT_QUERY_FORMAT_FLAG_BINARY = 0x00000002;
        private const int CMSG_ENCODED_MESSAGE = 29;

        /// <summary>
        /// SetLastError is on, but callers only test the bool result and never read the Win32 error
        /// code.
        /// </summary>
        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CryptQueryObject(
            int dwObjectType,
            [MarshalAs(UnmanagedType.LPWStr)] string pvObject,
            int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags,
            int dwFlags,
            out int pdwMsgAndCertEncodingType,
            out int pdwContentType,
            out int pdwFormatType,
            IntPtr phCertStore,
            out IntPtr phMsg,
            IntPtr ppvContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgGetParam(
            IntPtr hCryptMsg,
            int dwParamType,
            int dwIndex,
            byte[] pvData,
            ref int pcbData);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgClose(IntPtr hCryptMsg);

        #endregion

        /// <summary>
        /// 讀取檔案的簽署時間 (UTC)
        /// </summary>
        /// <param name="filePath">檔案路徑</param>
        /// <returns></returns>
        public static DateTime? GetSigningTimeUtc(string filePath)
        {
            // Returns before any native call, so a null or empty path never reaches
            // CryptQueryObject.
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            try
            {
                // A null result covers every native failure, including an unsigned file, a file
                // without embedded PKCS#7 content, or a failed read of the message bytes.
                byte[] encodedMessage = GetEmbeddedPkcs7(filePath);
                if (encodedMessage == null)
                {
                    return null;
                }
                SignedCms signedCms = new SignedCms();
                signedCms.Decode(encodedMessage);
                if (signedCms.SignerInfos.Count == 0)
                {
                    return null;
                }
                // Only the first signer is examined; any further signers are ignored.
                SignerInfo signerInfo = signedCms.SignerInfos[0];
                // 1) 先讀取 CounterSigner 的 signingTime 屬性，再讀取 RFC 3161 時間戳記
                foreach (SignerInfo counterSigner in signerInfo.CounterSignerInfos)
                {
                    // Counter-signer signingTime is checked before the RFC 3161 token, so when
                    // both exist the counter-signer's value is returned. The first matching
                    // attribute ends the search.
                    foreach (CryptographicAttributeObject attr in counterSigner.SignedAttributes)
                    {
                        if (attr.Oid.Value == OID_SigningTime && attr.Values.Count > 0)
                        {
                            Pkcs9SigningTime signingTime = new Pkcs9SigningTime();
                            signingTime.CopyFrom(attr.Values[0]);
                            // ToUniversalTime ensures a UTC result whatever kind Pkcs9SigningTime
                            // reports.
                            return signingTime.SigningTime.ToUniversalTime();
                        }
                    }
                }
                foreach (CryptographicAttributeObject attr in signerInfo.UnsignedAttributes)
                {
                    if (attr.Oid.Value != OID_Rfc3161Timestamp || attr.Values.Count == 0)
                    {
                        continue;
                    }
                    // A token without a readable genTime gives null and the loop moves on to the
                    // next timestamp attribute, so one malformed token does not hide a later valid
                    // one.
                    DateTime? genTime = ReadRfc3161GenTime(attr.Values[0].RawData);
                    if (genTime != null)
                    {
                        return genTime;
                    }
                }
            }
            catch (Exception ex)
            {
                // Decode errors, malformed tokens and parse exceptions all land here, and the
                // method still returns null after reporting the message.
                SingletonCmd.Instance.BroadcastMsg("[SignatureTimeHelper] Read signing time fail. " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 取出檔案中內嵌的 PKCS#7 簽章（等同 signtool verify /pa 所檢查的內容）
        /// </summary>
        private static byte[] GetEmbeddedPkcs7(string filePath)
        {
            bool queryResult = CryptQueryObject(
                CERT_QUERY_OBJECT_FILE,
                filePath,
                CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED,
                CERT_QUERY_FORMAT_FLAG_BINARY,
                0,
                out _,
                out _,
                out _,
                IntPtr.Zero,
                out IntPtr hMsg,
                IntPtr.Zero);
            // When the query fails no handle was produced, so there is nothing to close; the
            // try/finally below starts only after success.
            if (!queryResult)
            {
                return null;
            }
            try
            {
                // 第一次查詢取得資料長度
                int dataLength = 0;
                // Calling with a null buffer only fills dataLength with the size needed; the
                // second call copies the bytes into a buffer of exactly that size.
                if (!CryptMsgGetParam(hMsg, CMSG_ENCODED_MESSAGE, 0, null, ref dataLength) || dataLength <= 0)
                {
                    return null;
                }
                byte[] encodedMessage = new byte[dataLength];
                if (!CryptMsgGetParam(hMsg, CMSG_ENCODED_MESSAGE, 0, encodedMessage, ref dataLength))
                {
                    return null;
                }
                return encodedMessage;
            }
            finally
            {
                // Runs on every path after a successful query, including early returns, so the
                // message handle is always released.
                CryptMsgClose(hMsg);
            }
        }

        /// <summary>
        /// 讀取 RFC 3161 TimeStampToken 中的簽發時間 (TSTInfo.genTime, GeneralizedTime)
        /// </summary>
        private static DateTime? ReadRfc3161GenTime(byte[] tokenData)
        {
            SignedCms tokenCms = new SignedCms();
            tokenCms.Decode(tokenData);
            // Content is the DER-encoded TSTInfo wrapped by the token, not the token itself.
            byte[] tstInfo = tokenCms.ContentInfo.Content;
            if (tstInfo == null || tstInfo.Length == 0)
            {
                return null;
            }
            // TSTInfo : SEQUENCE { version, policy, messageImprint, serialNumber, genTime(GeneralizedTime), ... }
            int offset = 0;
            if (!TryReadAsn1Header(tstInfo, offset, Asn1Tag_Sequence, out int seqValueOffset, out int seqValueLength))
            {
                return null;
            }
            // end marks where the outer SEQUENCE's value stops, so the loop only walks its direct
            // children and does not descend into nested structures.
            int end = seqValueOffset + seqValueLength;
            offset = seqValueOffset;
            while (offset < end)
            {
                // The child's own tag is passed as the expected tag, so the header check cannot
                // fail on the tag; it only verifies that the length fits within the array.
                byte tag = tstInfo[offset];
                if (!TryReadAsn1Header(tstInfo, offset, tag, out int childOffset, out int childLength))
                {
                    return null;
                }
                // The first GeneralizedTime child is returned. In TSTInfo this is genTime, because
                // the fields before it use other tags.
                if (tag == Asn1Tag_GeneralizedTime)
                {
                    string text = Encoding.ASCII.GetString(tstInfo, childOffset, childLength);
                    return ParseGeneralizedTime(text);
                }
                // Skips the whole child, header plus value, to land on the next sibling's tag
                // byte.
                offset = childOffset + childLength;
            }
            return null;
        }

        /// <summary>
        /// 讀取 ASN.1 TLV 的 Tag 與長度 (支援 Definite Length)
        /// </summary>
        internal static bool TryReadAsn1Header(byte[] data, int offset, byte expectedTag, out int valueOffset, out int valueLength)
        {
            valueOffset = 0;
            valueLength = 0;
            // Needs at least the tag and first length byte. A mismatched tag returns false with
            // both outputs zero.
            if (offset + 1 >= data.Length || data[offset] != expectedTag)
            {
                return false;
            }
            int p = offset + 1;
            byte lengthByte = data[p++];
            if (lengthByte < 0x80)
            {
                valueLength = lengthByte;
            }
            else
            {
                // Long form: the low seven bits count the length bytes that follow. For example,
                // 0x82 0x01 0x2C gives lengthOfLength 2 and len 0x012C = 300. The indefinite form
                // 0x80 (zero length bytes) is rejected.
                int lengthOfLength = lengthByte & 0x7F;
                if (lengthOfLength == 0 || lengthOfLength > 4 || p + lengthOfLength > data.Length)
                {
                    return false;
                }
                int len = 0;
                for (int i = 0; i < lengthOfLength; i++)
                {
                    len = (len << 8) | data[p++];
                }
                // With four length bytes and the top bit set, the shift overflows into a negative
                // int, and that case is rejected here.
                if (len < 0)
                {
                    return false;
                }
                valueLength = len;
            }
            // Rejects a declared length running past the array, so callers can index the whole
            // value without bounds checks.
            if (p + valueLength > data.Length)
            {
                return false;
            }
            valueOffset = p;
            return true;
        }

        /// <summary>
        /// 解析 GeneralizedTime (YYYYMMDDHHMMSS[.fff]Z)
        /// </summary>
        internal static DateTime? ParseGeneralizedTime(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            // Only a trailing 'Z' is removed. A numeric offset such as +0800 is left in place and
            // makes the exact parse below fail.
            string core = text.Trim().TrimEnd('Z');
            int dotIndex = core.IndexOf('.');
            // Fractional seconds are dropped, so precision is whole seconds. A dot at index 0 is
            // kept and makes the parse fail.
            if (dotIndex > 0)
            {
                core = core.Substring(0, dotIndex);
            }
            // AssumeUniversal with AdjustToUniversal yields a DateTime of kind Utc with the same
            // clock value as the text.
            if (!DateTime.TryParseExact(core, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime result))
            {
                return null;
            }
            return result;
        }
    }
}
