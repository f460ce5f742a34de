/*
 * Carries local-to-gateway traffic. L2GCommandItem holds one of three payloads, license, exchange
 * pack or result list, together with the local IP it came from. L2GSessionManager is a plain FIFO
 * of received relay items, with no drop checks or locking beyond ConcurrentQueue.
 */
using Mivatix.Utility.Model.RelayItem;
using System;
using System.Collections.Concurrent;

namespace OMSGateway.Model.Session
{
    /// <summary>
    /// Each constructor sets Type and exactly one payload property, so consumers should branch on
    /// Type; the other two payloads stay null.
    /// </summary>
    public class L2GCommandItem
    {
        public L2GCommandType Type { get; set; }

        public string LocalIP { get; set; }

        public Mivatix.GRPC.StgExchange_Pack StgGM0Pack { get; set; }

        public System.Collections.Generic.List<Mivatix.GRPC.StgRsltInfo> GM0Infos { get; set; }

        public Mivatix.GRPC.StgLicenseInfo StgLicensePack { get; set; }

        public L2GCommandItem(string localIP, Mivatix.GRPC.StgExchange_Pack stgGM0Pack)
        {
            Type = L2GCommandType.ExchangePack;
            LocalIP = localIP;            
            StgGM0Pack = stgGM0Pack;
        }

         public L2GCommandItem(string localIP, System.Collections.Generic.List<Mivatix.GRPC.StgRsltInfo> gm0Infos)
        {
            Type = L2GCommandType.GM0Infos;
            LocalIP = localIP;
            GM0Infos = gm0Infos;
        }

        public L2GCommandItem(string localIP, Mivatix.GRPC.StgLicenseInfo stgLicense)
        {
            Type = L2GCommandType.GetLicense;
            LocalIP = localIP;
            StgLicensePack = stgLicense;
        }
    }


    public class L2GSessionManager
    {
        ConcurrentQueue<SessionL2GRelayItem> Queue { get; set; }

        public int Count => Queue.Count;

        public L2GSessionManager()
        {
            Queue = new ConcurrentQueue<SessionL2GRelayItem>();
        }

        /// <summary>
        /// Appends unconditionally; unlike the outbound managers, nothing is pruned here.
        /// </summary>
        public void Receive(SessionL2GRelayItem item)
        {
            Queue.Enqueue(item);
        }

        public bool TryDequeue(out SessionL2GRelayItem item)
        {
            return Queue.TryDequeue(out item);

        }
    }
}
