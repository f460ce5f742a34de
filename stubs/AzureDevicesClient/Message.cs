// Stand-in for Microsoft.Azure.Devices.Client (Azure IoT device SDK, not served here).
// A message to or from the IoT hub, the transport, and the symmetric-key device authentication.
using System;

namespace Microsoft.Azure.Devices.Client
{
    public class Message : IDisposable
    {
        private readonly byte[] _bytes;

        public Message(byte[] byteArray)
        {
            _bytes = byteArray ?? Array.Empty<byte>();
        }

        public string MessageId { get; set; }
        public DateTime EnqueuedTimeUtc { get; set; }
        public string ContentType { get; set; }
        public string ContentEncoding { get; set; }
        /// <summary>
        /// Given by the hub with a received message; completing the message hands it back.
        /// </summary>
        public string LockToken { get; internal set; }

        public byte[] GetBytes()
        {
            return _bytes;
        }

        public void Dispose()
        {
        }
    }

    public enum TransportType
    {
        Mqtt,
    }

    public interface IAuthenticationMethod
    {
    }

    public class DeviceAuthenticationWithRegistrySymmetricKey : IAuthenticationMethod
    {
        public DeviceAuthenticationWithRegistrySymmetricKey(string deviceId, string key)
        {
            DeviceId = deviceId;
            Key = key;
        }

        public string DeviceId { get; }
        public string Key { get; }
    }
}
