/*
 * Contract for a message tracked by main id and creation time that collects one result per local
 * IP.
 */
using System;

namespace OMSGateway.Model.Session
{
    interface ISessionMessageHandlerItem
    {
        DateTime CreationTime { get; set; }
        string MainMsgID { get; set; }

        bool AllHaveResult();
        void Set(string localIP, G2LMessageHandlerItemResult received);
    }
}
