/*
 * Queue sides for session drops, and C2G commands with None first.
 */
namespace OMSGateway.Model.Session
{
    public enum SessionDropType
    {
        Enqueue,
        Dequeue,
    }
    public enum C2GCommand
    {
        None,

        GW01_Rename,
        GW99_Unpair,
    }
}
