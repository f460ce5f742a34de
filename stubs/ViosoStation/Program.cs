// Stand-in for a VIOSO AnyStation player's remote control port, as lanlaLia's ViosoRemoteCtrl
// uses it: the client only opens a TCP connection (the station counts as present when it is
// accepted) and sends no command, so the station accepts connections, keeps each open until the
// client closes it and prints every line that comes, answering nothing.
// Start: mono ViosoStation.exe --ip 127.0.0.8 [--port 8080]
// It prints "Ready" once listening.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ViosoStation
{
    class Program
    {
        static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];
            var ip = IPAddress.Parse(options.TryGetValue("ip", out var a) ? a : "127.0.0.1");
            int port = options.TryGetValue("port", out var p) ? int.Parse(p) : 8080;

            var listener = new TcpListener(ip, port);
            listener.Start();
            Console.WriteLine("Remote control listening on " + ip + ":" + port);
            Console.WriteLine("Ready");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(TcpClient client)
        {
            string peer = client.Client.RemoteEndPoint.ToString();
            Console.WriteLine(peer + " connected");
            try
            {
                using (var reader = new StreamReader(client.GetStream()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        Console.WriteLine(peer + " < " + line);
                }
            }
            catch (IOException) { }
            finally { client.Close(); }
            Console.WriteLine(peer + " closed");
        }
    }
}
