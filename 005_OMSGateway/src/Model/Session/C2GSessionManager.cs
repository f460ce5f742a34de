/*
 * Thread-safe first-in first-out buffer of incoming relay items. Receive queues each item unless
 * the replaceable EnqueueIsDrop filter rejects it, and consumers drain the queue with TryDequeue.
 */
using Mivatix.Utility.Model.RelayItem;
using Mivatix.Utility.Model.Utility;
using Serilog;
using System;
using System.Collections.Concurrent;

namespace OMSGateway.Model.Session
{
    public class C2GSessionManager
    {
        private ILogger _logger { get; set; }

        private ConcurrentQueue<SessionC2GRelayItem> Queue { get; set; }

        public int Count => Queue.Count;

        /// <summary>
        /// By default every item is kept. Assign a predicate that returns true to discard matching
        /// items before they are queued.
        /// </summary>
        public Func<SessionC2GRelayItem, bool> EnqueueIsDrop = _ => false;

        public C2GSessionManager(ILogger logger)
        {
            _logger = logger;
            Queue = new ConcurrentQueue<SessionC2GRelayItem>();
        }

        public bool TryDequeue(out SessionC2GRelayItem item)
        {
            return Queue.TryDequeue(out item);
        }

        public void Receive(SessionC2GRelayItem item)
        {
            if (EnqueueIsDrop(item))
            {
                return;
            }

            Queue.Enqueue(item);
        }
    }
}
