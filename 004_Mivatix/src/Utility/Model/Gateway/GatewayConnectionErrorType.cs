namespace Mivatix.Utility.Model.Gateway;

/// <summary>
/// Values are implicit from 0 in declaration order, so inserting a member renumbers every later
/// one.
/// </summary>
public enum GatewayConnectionErrorType
{
    /// <summary>無錯誤</summary>
    None,
    /// <summary>
    /// <para>捷徑檔案Peer不符合連線Gateway所示機碼</para>
    /// <para>例如 HybridGateway_915380037A552600.url</para>
    /// <para>Peer =          915380037A552600，需比對</para>
    /// <para>HKEY_LOCAL_MACHINE/SOFTWARE/WOW6432Node/Mivatix/HybridGateway/Peer的REG_SZ</para>
    /// <para>Peer.Value =     "915380037A552600" 即是正確的捷徑</para>
    /// </summary>
    PeerNotValid,
    /// <summary>連線尚未被驗證，第一次輸入hash key尚未生效</summary>
    NotAuthenticated,
    /// <summary>
    /// <para>連線驗證失敗</para>
    /// </summary>
    HashNotValid,
    /// <summary>The peer address of the call is not an IPv4 address</summary>
    UnknownPeer,
    /// <summary>The peer IP is not one of the allowed local IPs</summary>
    PermissionDenied,
    /// <summary>The k2 header or the key answer did not pass the check</summary>
    BadK2
}
