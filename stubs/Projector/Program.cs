// Stand-in for one projector on the network, for lanlaLia's device clients: it serves the
// telnet/RS232-over-TCP lines of AsyncRS232 (Rs232.cs), PJLink class 1/2 (PJLink.cs), JSON-RPC
// (JsonRpc.cs), CGI over HTTP (Cgi.cs) and the Calibre LED protocol (Calibre.cs), each on its
// own TCP port of one loopback address. All protocols share one device state, so what one
// command sets (power, input, mute...) a later query reads back, whatever protocol asks.
// Start: mono Projector.exe --ip 127.0.0.2 [--telnet 23] [--pjlink 4352] [--jsonrpc 1688]
//        [--cgi 80] [--calibre 30000] [--password x] [--name N] [--model M] [--serial S]
//        [--mac 02:00:7F:00:00:02] [--type 1]
// Each protocol listens only when its port option is given. It prints "Ready" once all listen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Projector
{
    /// <summary>
    /// The projector's state. Every handler locks Lock while it reads or changes it.
    /// </summary>
    class Device
    {
        public readonly object Lock = new object();
        public string Ip, Name, Model, Serial, Mac, Password, Version = "1.0.0";
        /// <summary>Device type code answered to "~XX149 1": 1 projector, 2 IFP, 3 AIO LED, 4 flat panel, 5 control hub.</summary>
        public string Type;
        public bool PowerOn, AudioMute, VideoMute, Freeze, OsdLocked, LogoOn;
        /// <summary>Input as the RS232 read code (see Rs232.InputWriteToRead), HDMI1 at start.</summary>
        public string Input = "7";
        public string PJLinkInput = "31";
        public int Volume = 10, Preset = 1, BaudRate = 9600, AcuX, AcuY;
        public string PortMode = "1", Orientation = "Horizontal", CameraResolution = "1280x720", ActiveFocusStatus = "0";
        public string OsdData, Message = "", Broadcast = "";
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public readonly Dictionary<string, byte[]> Uploads = new Dictionary<string, byte[]>();
        private double _lampSeconds;
        private DateTime _onSince;

        public void SetPower(bool on)
        {
            if (on && !PowerOn) _onSince = DateTime.Now;
            if (!on && PowerOn) _lampSeconds += (DateTime.Now - _onSince).TotalSeconds;
            PowerOn = on;
        }

        public int LampHours
        {
            get { return (int)((_lampSeconds + (PowerOn ? (DateTime.Now - _onSince).TotalSeconds : 0)) / 3600); }
        }
    }

    class Program
    {
        public static readonly Device Device = new Device();
        private static readonly Random _random = new Random();

        static void Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];
            string Option(string name, string fallback) => options.TryGetValue(name, out var v) ? v : fallback;

            var ip = IPAddress.Parse(Option("ip", "127.0.0.1"));
            byte[] b = ip.GetAddressBytes();
            Device.Ip = ip.ToString();
            Device.Password = Option("password", "");
            Device.Name = Option("name", "Projector " + ip);
            Device.Model = Option("model", "STANDIN-P1");
            Device.Serial = Option("serial", "SN" + string.Concat(b.Select(x => x.ToString("D3"))));
            Device.Mac = Option("mac", "02:00:" + string.Join(":", b.Select(x => x.ToString("X2"))));
            Device.Type = Option("type", "1");
            Device.OsdData = Convert.ToBase64String(Encoding.ASCII.GetBytes("OSD settings of " + Device.Name));

            if (options.ContainsKey("telnet")) Listen(ip, int.Parse(options["telnet"]), "telnet", Rs232.Serve);
            if (options.ContainsKey("pjlink")) Listen(ip, int.Parse(options["pjlink"]), "PJLink", PJLink.Serve);
            if (options.ContainsKey("jsonrpc")) Listen(ip, int.Parse(options["jsonrpc"]), "JSON-RPC", JsonRpc.Serve);
            if (options.ContainsKey("calibre")) Listen(ip, int.Parse(options["calibre"]), "Calibre", Calibre.Serve);
            if (options.ContainsKey("cgi")) Cgi.Start(Device.Ip, int.Parse(options["cgi"]));
            Console.WriteLine("Ready");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Accepts connections on ip:port and serves each on its own thread until it closes.
        /// </summary>
        private static void Listen(IPAddress ip, int port, string protocol, Action<TcpClient> serve)
        {
            var listener = new TcpListener(ip, port);
            listener.Start();
            Console.WriteLine(protocol + " listening on " + ip + ":" + port);
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        try { serve(client); }
                        catch (Exception ex) { Console.WriteLine(protocol + " connection ended: " + ex.Message); }
                        finally { client.Close(); }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Reads one line up to the end character; CR and LF are dropped, and so are telnet option
        /// negotiations (IAC plus two bytes, as the AIO init packet sends). Null once the peer closes.
        /// </summary>
        public static string ReadLine(Stream stream, char end)
        {
            var bytes = new MemoryStream();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0) return bytes.Length > 0 ? Encoding.UTF8.GetString(bytes.ToArray()) : null;
                if (b == 0xFF) { stream.ReadByte(); stream.ReadByte(); continue; }
                if (b == end) return Encoding.UTF8.GetString(bytes.ToArray());
                if (b != '\r' && b != '\n') bytes.WriteByte((byte)b);
            }
        }

        public static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        public static void Log(string protocol, string request, string reply)
        {
            Console.WriteLine(protocol + " < " + request + " > " + reply);
        }

        public static string RandomHex(int length)
        {
            lock (_random)
                return string.Concat(Enumerable.Range(0, length).Select(_ => _random.Next(16).ToString("x")));
        }

        public static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(x => x.ToString("x2")));
        }
    }
}
