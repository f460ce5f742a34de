/*
 * Tracks messages sent out to several local IPs and collects one result per IP. An item keyed by
 * its main message id is registered with Create, replies and errors are stored with Set or
 * SetError, IsAllResult reports when every IP has answered, and Get and Remove then release it.
 * GetTimeoutItems picks stale items by creation time, and IPsToDict builds the per-IP table in
 * which every IP starts unanswered. Both the item table and the per-IP tables are
 * ConcurrentDictionary instances, so individual adds, removes and per-key writes can come from
 * several threads.
 */
using Mivatix.GRPC;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace OMSGateway.Model.Session
{
    internal class SessionMessageHandler
    {
        /// <summary>
        /// Each IP starts mapped to null, meaning no result yet; ToDictionary throws if the list
        /// repeats an IP or is null.
        /// </summary>
        internal static ConcurrentDictionary<string, G2LMessageHandlerItemResult> IPsToDict(List<string> ips)
        {
            return new ConcurrentDictionary<string, G2LMessageHandlerItemResult>(
                ips.ToDictionary(o => o, o => (G2LMessageHandlerItemResult)null)
                );
        }
    }

    internal class SessionMessageHandler<T> where T : ISessionMessageHandlerItem
    {
        internal ConcurrentDictionary<string, T> MainMsgIdToItem { get; set; }


        internal SessionMessageHandler()
        {
            MainMsgIdToItem = new ConcurrentDictionary<string, T>();
        }


        internal void Create(T item)
        {
            // TryAdd keeps the first item when the same main message id is created twice, and the
            // second call is silently dropped.
            MainMsgIdToItem.TryAdd(item.MainMsgID, item);
        }


        internal bool Exist(string azureMsgID)
        {
            return MainMsgIdToItem.ContainsKey(azureMsgID);
        }


        /// <summary>
        /// ToArray takes a snapshot so concurrent adds or removes do not disturb the scan. Example:
        /// with ts of 30 seconds, an item created 45 seconds ago is returned and one created 10
        /// seconds ago is not; nothing is removed here.
        /// </summary>
        internal List<T> GetTimeoutItems(TimeSpan ts)
        {
            return MainMsgIdToItem.ToArray()
                .Where(o => DateTime.Now - o.Value.CreationTime > ts)
                .Select(o => o.Value).ToList();
        }


        internal void Set(string azureMsgID, string localIP, StreamToGateway received)
        {
            // The indexer throws KeyNotFoundException if the id was never created or is already
            // removed, and the same holds for IsAllResult, SetError and Get.
            MainMsgIdToItem[azureMsgID].Set(localIP, G2LMessageHandlerItemResult.Factory(received));
        }


        internal bool IsAllResult(string azureMsgID)
        {
            return MainMsgIdToItem[azureMsgID].AllHaveResult();
        }

        internal bool SetError(string azureMsgID, string localIP, string errMsg)
        {
            // Stores the error as a failed result for that IP, then returns whether every IP now
            // has a result.
            MainMsgIdToItem[azureMsgID].Set(localIP, G2LMessageHandlerItemResult.Factory(errMsg));
            return MainMsgIdToItem[azureMsgID].AllHaveResult();
        }


        internal T Get(string azureMsgID)
        {
            return MainMsgIdToItem[azureMsgID];
        }

        internal bool Remove(string azureMsgID)
        {
            T tmp;
            return MainMsgIdToItem.TryRemove(azureMsgID, out tmp);
        }
    }


    internal class G2LMessageHandlerItemResult
    {
        internal bool IsSuccess { get; set; }
        internal StreamToGateway Stg { get; set; }
        internal string ErrorMessage { get; set; }

        public G2LMessageHandlerItemResult(bool isSuccess, StreamToGateway stg, string errorMessage)
        {
            IsSuccess = isSuccess;
            Stg = stg;
            ErrorMessage = errorMessage;
        }


        /// <summary>
        /// A success result carries the received stream and an empty error message, while the
        /// string overload builds a failure with no stream.
        /// </summary>
        public static G2LMessageHandlerItemResult Factory(StreamToGateway stg)
        {
            return new G2LMessageHandlerItemResult(true, stg, string.Empty);
        }

        public static G2LMessageHandlerItemResult Factory(string errorMessage)
        {
            return new G2LMessageHandlerItemResult(false, null, errorMessage);
        }
    }


    internal class G2LMessageHandlerItem : ISessionMessageHandlerItem
    {

        public string MainMsgID { get; set; }
        public DateTime CreationTime { get; set; }

        internal ConcurrentDictionary<string, G2LMessageHandlerItemResult> LocalIPToResult { get; set; }


        public G2LMessageHandlerItem(string mainMsgID, DateTime creationTime, ConcurrentDictionary<string, G2LMessageHandlerItemResult> localIPToResult)
        {
            this.MainMsgID = mainMsgID;
            this.CreationTime = creationTime;
            this.LocalIPToResult = localIPToResult;
        }


        public void Set(string localIP, G2LMessageHandlerItemResult received)
        {
            // Results from IPs not in the original table are ignored, so the expected IPs are
            // fixed at creation; a later result for the same IP overwrites the earlier one.
            if (LocalIPToResult.ContainsKey(localIP))
            {
                LocalIPToResult[localIP] = received;
            }
        }



        public bool AllHaveResult()
        {
            // An empty table yields true, since All over no entries is true.
            return LocalIPToResult.ToArray().All(o => o.Value != null);
        }
    }

    /// <summary>
    /// Uses the same per-IP result tracking as G2LMessageHandlerItem and adds a message number and
    /// a flag taken from the constructor's fromCloud argument.
    /// </summary>
    internal class C2LMessageHandlerItem : ISessionMessageHandlerItem
    {

        public string MainMsgID { get; set; }
        public DateTime CreationTime { get; set; }

        internal ConcurrentDictionary<string, G2LMessageHandlerItemResult> LocalIPToResult { get; set; }

        internal string MessageNo { get; set; }

        internal bool IsFromCloud { get; set; }


        public C2LMessageHandlerItem(string mainMsgID, DateTime creationTime, ConcurrentDictionary<string, G2LMessageHandlerItemResult> localIPToResult, string messageNo, bool fromCloud)
        {
            this.MainMsgID = mainMsgID;
            this.CreationTime = creationTime;
            this.LocalIPToResult = localIPToResult;
            this.MessageNo = messageNo;
            IsFromCloud = fromCloud;
        }


        public void Set(string localIP, G2LMessageHandlerItemResult received)
        {
            if (LocalIPToResult.ContainsKey(localIP))
            {
                LocalIPToResult[localIP] = received;
            }
        }



        public bool AllHaveResult()
        {
            return LocalIPToResult.ToArray().All(o => o.Value != null);
        }
    }
    
}
