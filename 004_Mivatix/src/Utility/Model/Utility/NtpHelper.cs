using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;

namespace Mivatix.Utility.Model.Utility
{
    public class NtpHelper
    {
        /// <summary>
        /// Get UTC time from the NTP server.
        /// </summary>
        /// <param name="ntpServer"></param>
        /// <returns></returns>
        public static DateTime GetNetworkTime(string ntpServer)
        {
            // NTP message size - 16 bytes of the digest (RFC 2030)
            var ntpData = new byte[48];

            //Setting the Leap Indicator, Version Number and Mode values
            ntpData[0] = 0x1B; //LI = 0 (no warning), VN = 3 (IPv4 only), Mode = 3 (Client Mode)

            var dns = Dns.GetHostEntry(ntpServer);
            var addresses = dns.AddressList;
            // Prefers an IPv4 address and falls back to the first address of any family.
            var primaryAddress = addresses
                                .FirstOrDefault(o => o.AddressFamily == AddressFamily.InterNetwork)
                                ??
                                addresses.FirstOrDefault();

            // Thrown when the name resolves to no address at all.
            if (primaryAddress == null)
                throw new SocketException(11001);

            // Port 123 is the standard NTP port.
            var ipEndPoint = new IPEndPoint(primaryAddress, 123);

            using (var socket = new Socket(primaryAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                // On UDP, Connect only fixes the default peer; no packet is sent yet.
                socket.Connect(ipEndPoint);

                //Stops code hang if NTP is blocked
                socket.ReceiveTimeout = 3000;

                // The reply overwrites the same 48-byte buffer. Receive throws SocketException
                // after the 3 s timeout.
                socket.Send(ntpData);
                socket.Receive(ntpData);
                socket.Close();
            }

            //Offset to get to the "Transmit Timestamp" field (time at which the reply 
            //departed the server for the client, in 64-bit timestamp format."
            const byte serverReplyTime = 40;

            //Get the seconds part
            ulong intPart = BitConverter.ToUInt32(ntpData, serverReplyTime);

            //Get the seconds fraction
            ulong fractPart = BitConverter.ToUInt32(ntpData, serverReplyTime + 4);

            //Convert From big-endian to little-endian
            intPart = SwapEndianness(intPart);
            fractPart = SwapEndianness(fractPart);

            // The fraction counts 1/2^32 s, so 0x80000000 adds 500 ms. The seconds are counted
            // from 1900.
            var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

            //**UTC** time
            var networkDateTime = (new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddMilliseconds((long)milliseconds);

            return networkDateTime;
        }

        /// <summary>
        /// Reverses the byte order of the low 32 bits: 0x11223344 becomes 0x44332211. NTP fields
        /// are big-endian, and BitConverter reads host order.
        /// </summary>
        static uint SwapEndianness(ulong x)
        {
            return (uint)(((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }
    }
}
