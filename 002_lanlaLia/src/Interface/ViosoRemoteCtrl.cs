using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace lanlaLia.Interface
{
    /// <summary>
    /// Remote control client of a VIOSO AnyStation player (TCP, port 8080 by default). The
    /// station counts as present when its remote control port accepts a connection.
    /// </summary>
    public class ViosoRemoteCtrl
    {
        public const int DEFAULT_PORT = 8080;
        private const int DEFAULT_TIMEOUT = 3000;
        private TcpClient _client = null;
        private string _ip;
        private int _port;

        public ViosoRemoteCtrl()
        {
        }

        #region properties
        public bool IsConnected
        {
            get { return _client != null && _client.Connected; }
        }
        #endregion properties

        /// <summary>
        /// Opens the remote control connection; the task's result is false when the station does
        /// not answer within the timeout.
        /// </summary>
        public Task<bool> Connect(string ip, int port = DEFAULT_PORT, int timeout = DEFAULT_TIMEOUT)
        {
            Close();
            _ip = ip;
            _port = port;
            return Task.Factory.StartNew<bool>(() =>
            {
                var client = new TcpClient();
                try
                {
                    if (!client.ConnectAsync(ip, port).Wait(timeout) || !client.Connected)
                    {
                        client.Close();
                        LogWriteLine("Connect", "Connect timeout");
                        return false;
                    }
                    _client = client;
                    LogWriteLine("Connect", "Connected");
                    return true;
                }
                catch (Exception e)
                {
                    client.Close();
                    LogWriteLine("Connect", e.Message);
                    return false;
                }
            });
        }

        public void Close()
        {
            _client?.Close();
            _client = null;
        }

        private void LogWriteLine(string method, string str)
        {
            SingletonCmd.Instance.BroadcastMsg(_ip + ":" + _port + " <MONITOR> <ViosoRemoteCtrl> [" + method + "]:" + str);
        }
    }
}
