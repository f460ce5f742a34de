/*
 * Three command kinds carried by L2G session messages.
 */
namespace OMSGateway.Model.Session
{
    public enum L2GCommandType
    {
        ExchangePack,
        GM0Infos,

        GetLicense,
    }
}
