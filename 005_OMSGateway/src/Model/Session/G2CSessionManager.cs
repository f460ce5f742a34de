/*
 * Holds one FIFO queue of gateway-to-cloud relay items and prunes its head with caller-supplied
 * predicates before every enqueue and dequeue. Callers assign EnqueueIsDrop and DequeueIsDrop; the
 * defaults keep every item. TryDequeue passes the cloud creation time to the dequeue predicate so
 * stale items can be discarded first. EnqueueT3_GF01 is a helper that builds a type 3 GF01
 * response tagged with the gateway GUID and queues it through Enqueue.
 */
using Mivatix.Utility.Model.RelayItem;
using Mivatix.Utility.Model.Utility;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace OMSGateway.Model.Session
{
    public class G2CSessionManager
    {
        ILogger _logger { get; set; }

        ConcurrentQueue<SessionG2CRelayItem> Queue { get; set; }

        public int Count => Queue.Count;

        /// <summary>
        /// Shared by both drop checks and TryDequeue so that the head item a predicate judged is
        /// the one that gets dequeued.
        /// </summary>
        readonly object Locker = new object();

        public G2CSessionManager(ILogger logger)
        {
            _logger = logger;

            Queue = new ConcurrentQueue<SessionG2CRelayItem>();
        }

        /// <summary>
        /// Drop items at the head of the queue while EnqueueIsDrop says so.
        /// </summary>
        private void EnqueueDropCheck()
        {
            lock (Locker)
            {
                // Only the head is examined: with [A, B, C] where the predicate drops A and C, A
                // is removed, B is kept and the loop stops, so C stays queued.
                while (Queue.TryPeek(out SessionG2CRelayItem res))
                {
                    // A null delegate counts as "keep", which ends the loop.
                    bool isDrop = EnqueueIsDrop?.Invoke(_logger, res) ?? false;

                    if (!isDrop)
                        break;
                    Queue.TryDequeue(out _);
                }
            }
        }

        private void DequeueDropCheck(DateTime cloudCreationTime)
        {
            lock (Locker)
            {
                while (Queue.TryPeek(out SessionG2CRelayItem res))
                {
                    bool isDrop = DequeueIsDrop?.Invoke(_logger, res, cloudCreationTime) ?? false;

                    if (!isDrop)
                        break;
                    Queue.TryDequeue(out _);
                }
            }
        }

        /// <summary>
        /// Replace this to prune on enqueue; the default returns false, so nothing is dropped.
        /// </summary>
        public Func<ILogger, SessionG2CRelayItem, bool> EnqueueIsDrop =
                (_,__) => { return false; }; 

        public Func<ILogger, SessionG2CRelayItem, DateTime, bool> DequeueIsDrop =
            (_, __, ___) => { return false; };

        #region Public method override

        public void Enqueue(SessionG2CRelayItem item)
        {
            _logger.Information("EnqueueG2C : " + item.CustomToString());

            EnqueueDropCheck();

            Queue.Enqueue(item);
        }

        public bool TryDequeue(DateTime cloudCreationTime, out SessionG2CRelayItem item)
        {
            // Stale head items are removed against cloudCreationTime before the real dequeue, so
            // the returned item is the first one the predicate keeps.
            DequeueDropCheck(cloudCreationTime);

            lock (Locker)
                return Queue.TryDequeue(out item);
        }

        /// <summary>
        /// A wrap of type 3 response.
        /// DOC: Table 54
        /// </summary>
        /// <param name="g2c"></param>
        /// <param name="errorType"></param>
        /// <param name="iotBody"></param>
        /// <param name="sysError"></param>
        public static void EnqueueT3_GF01(G2CSessionManager g2c,
            string errorType, string iotBody, string sysError)
        {
            // The gateway GUID comes from global registry state, so it must be set before this
            // helper is called.
            var gmRslt = Mivatix.Utility.Model.Azure.IoTMessages.IoTMsgResponse_T3_GF01.CreateBasic(
                GlobalInstance.I.TheRegistryVM.GatewayGuid,
                new Mivatix.Utility.Model.Azure.IoTMessages.IoTMsgResponse_T3_Rslt
                {
                    ErrorType = errorType,
                    IoTBody = iotBody,
                    SysError = sysError
                });
            g2c.Enqueue(SessionG2CRelayItem.Factor(gmRslt));
        }
        #endregion //Public method override
    }

}
