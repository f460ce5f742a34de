/*
 * Resolves the local host name through DNS and returns its addresses as strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Mivatix.Utility.Model.Utility
{
    public class IPHelper
    {
        /// <summary>
        /// Get local ip list
        /// </summary>
        /// <returns></returns>
        public static List<string> GetIPs()
        {
            // Includes every address the resolver returns, IPv4 and IPv6 alike, in resolver order.
            return
                Dns.GetHostEntry(Dns.GetHostName())
                .AddressList.Select(a => a.ToString()).ToList(); ;
        }

        /// <summary>
        /// Least the ipv4.
        /// </summary>
        /// <returns></returns>
        public static string GetIPv4()
        {
            // Returns the first IPv4 address, or null when the host has none.
            var res = Dns.GetHostEntry(Dns.GetHostName())
                .AddressList.FirstOrDefault(h => h.AddressFamily == AddressFamily.InterNetwork)?
                .ToString();
            return res;
        }
    }
}
