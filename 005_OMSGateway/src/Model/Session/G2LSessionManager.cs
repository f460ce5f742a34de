/*
 * Keeps a separate outbound gateway-to-local queue for each local IP, each guarded by its own lock
 * object from _g2lLocks. Before every enqueue or dequeue, DropCheck removes head items that the
 * IsDrop predicate rejects, telling it whether the check is for an enqueue or a dequeue.
 * EnqueueExchangeCmd and EnqueueGetLicenseCmd build a StreamFromGateway message, validate it and
 * queue it through Enqueue. Queues and locks are created on first use of an IP and are never
 * removed.
 */
using Mivatix.GRPC;
using Mivatix.Utility.Model.RelayItem;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using Mivatix.Utility.Model.gRPC.Utilities;

namespace OMSGateway.Model.Session
{
    public class G2LSessionManager
    {
        ILogger _logger { get; set; }

        /// <summary>
        /// Returns the lock for one IP, so work on different IPs does not block.
        /// </summary>
        object _getG2LLocks(string ip)
        {
            return _g2lLocks.GetOrAdd(ip, new object());
        }

        ConcurrentDictionary<string, ConcurrentQueue<SessionG2LRelayItem>> LocalQueueDict { get; set; }

        /// <summary>
        /// An unseen IP gets an empty queue, so even TryDequeue or DropCheck on an unknown IP adds
        /// an entry.
        /// </summary>
        ConcurrentQueue<SessionG2LRelayItem> GetLocalQueue(string ip)
        {
            return LocalQueueDict.GetOrAdd(ip,
                new ConcurrentQueue<SessionG2LRelayItem>()
            );
        }

        /// <summary>
        /// Sums over a snapshot of all queues: two IPs holding 3 and 2 items give 5.
        /// </summary>
        public int Count => LocalQueueDict.Values.ToArray().Sum(q=>q.Count);

        readonly ConcurrentDictionary<string, object> _g2lLocks = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Gets the drop type and the IP with each head item; the default returns false, so nothing
        /// is dropped.
        /// </summary>
        public Func<ILogger, SessionDropType, string, SessionG2LRelayItem, bool> IsDrop =
            (_,_1,_2,_3) => { return false; };


        public G2LSessionManager(ILogger logger)
        {
            _logger = logger;

            LocalQueueDict = new ConcurrentDictionary<string, ConcurrentQueue<SessionG2LRelayItem>>();
        }

        void DropCheck(string localIP, SessionDropType dt)
        {
            ConcurrentQueue<SessionG2LRelayItem> queue = GetLocalQueue(localIP);

            lock (_getG2LLocks(localIP))
            {
                // Stops at the first item the predicate keeps; items behind it are not checked.
                while (queue.TryPeek(out SessionG2LRelayItem res))
                {
                    if (!IsDrop(_logger, dt, localIP, res))
                        break;

                    queue.TryDequeue(out SessionG2LRelayItem r);
                }
            }
        }

        internal void Enqueue(ILogger logger, string localIP, SessionG2LRelayItem msg)
        {
            logger.Information($"EnqueueG2L, localIP: '{localIP}', {msg}");

            DropCheck(localIP, SessionDropType.Enqueue);

            GetLocalQueue(localIP).Enqueue(msg);
        }

        public bool TryDequeue(string localIP, out SessionG2LRelayItem res)
        {
            DropCheck(localIP, SessionDropType.Dequeue);

            ConcurrentQueue<SessionG2LRelayItem> queue = GetLocalQueue(localIP);

            // Taken under the same per-IP lock as DropCheck so the dequeue does not interleave
            // with a pruning pass.
            lock (_getG2LLocks(localIP))
                return queue.TryDequeue(out res);
        }

        internal void EnqueueExchangeCmd(ILogger logger, string localIP, System.Collections.Generic.KeyValuePair<string, bool>[] localEnableArr)
        {

            SfgExchangeInfo_Pack pInfo = new SfgExchangeInfo_Pack();

            // Each pair becomes one device entry: the key is the device IP and the value is its
            // routing flag.
            foreach (var h in localEnableArr)
            {
                string ip = h.Key;
                bool enable = h.Value;

                pInfo.Devices.Add(new SfgExchangeInfo_PackDevice { DeviceIp = ip, RoutingEnable = enable });
            }

            StreamFromGateway wrap = new StreamFromGateway
            {
                CurrTimetag = Mivatix.Utility.Model.Utility.DateTimeHelper.GetStrUtcNow(),
                GMsgId = "Exchange-" + GRpcMessageHelper.GetMessageId(),
                Command = GRpcMessageHelper.EnumToStr(FromGatewayCommand.ExchangeInfo),

                ExchangeInfoPack = pInfo
            };

            // An invalid message is logged and not queued, and the caller gets no return value
            // telling it so.
            if (!GRpcMessageHelper.IsValid(wrap, out string msg))
            {
                logger.Error($"ExchangeInfo error, not valid: {msg}, drop");
                return;
            }

            // A null GMsgId becomes an empty id on the relay item.
            SessionG2LRelayItem item = new SessionG2LRelayItem(wrap, wrap.GMsgId ?? "");

            Enqueue(logger, localIP, item);
        }

        internal void EnqueueGetLicenseCmd(ILogger logger, string localIP, string rejectedToken)
        {
            SfgLicense_Pack pInfo = new SfgLicense_Pack();
            pInfo.Tag = "";
            // A null rejected token is sent as an empty string.
            pInfo.RejectedToken = rejectedToken ?? "";
         
            StreamFromGateway wrap = new StreamFromGateway
            {
                CurrTimetag = Mivatix.Utility.Model.Utility.DateTimeHelper.GetStrUtcNow(),
                GMsgId = "GetLicense-" + GRpcMessageHelper.GetMessageId(),
                Command = GRpcMessageHelper.EnumToStr(FromGatewayCommand.GetLicense),

                LicensePack = pInfo
            };

            if (!GRpcMessageHelper.IsValid(wrap, out string msg))
            {
                logger.Error($"GetLicense error, not valid: {msg}, drop");
                return;
            }

            SessionG2LRelayItem item = new SessionG2LRelayItem(wrap, wrap.GMsgId);

            Enqueue(logger, localIP, item);
        }
    }
}
