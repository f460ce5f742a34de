// Stand-in for the transport of the Azure IoT device SDK (not served here): how DeviceClient and
// ProvisioningDeviceClient reach the stubs/IoTHub stand-in server, HTTP on the host they are given,
// each call signed with the device's symmetric key.
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Azure.Devices.Client
{
    internal static class ServiceCall
    {
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        /// <summary>
        /// A host name ("127.0.0.1:5300") or a full base URL.
        /// </summary>
        internal static string BaseUrl(string host)
        {
            return (host.Contains("://") ? host : "http://" + host).TrimEnd('/') + "/";
        }

        /// <summary>
        /// "SharedAccessSignature sr=..&amp;sig=..&amp;se=..": the resource and expiry signed with
        /// HMAC-SHA256 under the Base64 key, valid for an hour.
        /// </summary>
        internal static string Signature(string base64Key, string resource)
        {
            string expiry = (DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600).ToString();
            using (var hmac = new HMACSHA256(Convert.FromBase64String(base64Key)))
            {
                string sig = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(resource + "\n" + expiry)));
                return "SharedAccessSignature sr=" + Uri.EscapeDataString(resource) + "&sig=" + Uri.EscapeDataString(sig) + "&se=" + expiry;
            }
        }
    }
}
