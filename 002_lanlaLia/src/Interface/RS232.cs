namespace lanlaLia.Interface
{
    /// <summary>
    /// The telnet command client under the name and constructor the device search and property
    /// pages use; it is AsyncRS232. The link is always telnet (useTelnet is kept for the callers).
    /// </summary>
    public class RS232 : AsyncRS232
    {
        public RS232(string hostname, bool useTelnet, int port) : base(hostname, port)
        {
        }
    }
}
