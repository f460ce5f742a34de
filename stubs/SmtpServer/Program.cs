// Stand-in for the SMTP server a user sets in lanlaLia's e-mail settings (Tool/EmailCtrl, which
// always asks for TLS): ESMTP on a loopback port with STARTTLS, then AUTH LOGIN or PLAIN, MAIL,
// RCPT, DATA. Mail is taken only over TLS and, when users are given, only after AUTH. Each
// message is saved as <n>.eml (the DATA as sent) in the output folder.
// Start: mono SmtpServer.exe --port 2525 --cert server.pfx [--certpass pw] --out <folder>
//        [--user name:password]...   (PKCS#12 with the key; openssl: pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES)
// It listens on 127.0.0.1:<port> and prints "Ready".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace SmtpServer
{
    class Program
    {
        private static readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        private static X509Certificate2 _certificate;
        private static string _outFolder;
        private static int _count;

        static void Main(string[] args)
        {
            int port = 0;
            string cert = null, certPass = "";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--cert": cert = args[i + 1]; break;
                    case "--certpass": certPass = args[i + 1]; break;
                    case "--out": _outFolder = args[i + 1]; break;
                    case "--user":
                        int colon = args[i + 1].IndexOf(':');
                        Users[args[i + 1].Substring(0, colon)] = args[i + 1].Substring(colon + 1);
                        break;
                }
            }
            _certificate = new X509Certificate2(cert, certPass);
            Directory.CreateDirectory(_outFolder);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SMTP server on 127.0.0.1:" + port + ", mail to " + _outFolder);
            Console.WriteLine("Ready");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Session(client)) { IsBackground = true }.Start();
            }
        }

        private static void Session(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    bool tls = false;
                    string user = null, from = null;
                    var to = new List<string>();
                    Reply(stream, "220 localhost ESMTP stand-in");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        string arg = line.Length > verb.Length ? line.Substring(verb.Length + 1) : "";
                        switch (verb)
                        {
                            case "EHLO":
                            case "HELO":
                                Reply(stream, "250-localhost", tls ? "250-AUTH LOGIN PLAIN" : "250-STARTTLS", "250 8BITMIME");
                                break;
                            case "STARTTLS":
                                Reply(stream, "220 Go ahead");
                                var ssl = new SslStream(stream, false);
                                ssl.AuthenticateAsServer(_certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
                                stream = ssl;
                                reader = new StreamReader(stream, Encoding.ASCII);
                                tls = true;
                                user = null;
                                break;
                            case "AUTH":
                                user = tls ? Authenticate(stream, reader, arg) : null;
                                Reply(stream, user != null ? "235 Authenticated" : "535 Authentication failed");
                                break;
                            case "MAIL":
                                if (!tls) { Reply(stream, "530 Must issue STARTTLS first"); break; }
                                if (Users.Count > 0 && user == null) { Reply(stream, "530 Authentication required"); break; }
                                from = arg;
                                to.Clear();
                                Reply(stream, "250 OK");
                                break;
                            case "RCPT":
                                if (from == null) { Reply(stream, "503 MAIL first"); break; }
                                to.Add(arg);
                                Reply(stream, "250 OK");
                                break;
                            case "DATA":
                                if (to.Count == 0) { Reply(stream, "503 RCPT first"); break; }
                                Reply(stream, "354 End data with <CR><LF>.<CR><LF>");
                                var data = new StringBuilder();
                                while ((line = reader.ReadLine()) != null && line != ".")
                                {
                                    data.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                                }
                                string file = Path.Combine(_outFolder, Interlocked.Increment(ref _count) + ".eml");
                                File.WriteAllText(file, data.ToString());
                                Console.WriteLine("Mail " + from + " -> " + string.Join(", ", to) + " saved as " + file);
                                from = null;
                                Reply(stream, "250 OK queued");
                                break;
                            case "RSET":
                                from = null;
                                to.Clear();
                                Reply(stream, "250 OK");
                                break;
                            case "NOOP":
                                Reply(stream, "250 OK");
                                break;
                            case "QUIT":
                                Reply(stream, "221 Bye");
                                return;
                            default:
                                Reply(stream, "502 Command not implemented");
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Session ended: " + ex.GetBaseException().Message);
            }
        }

        /// <summary>AUTH LOGIN or PLAIN; the user name when the password matches, else null.</summary>
        private static string Authenticate(Stream stream, StreamReader reader, string arg)
        {
            string[] parts = arg.Split(' ');
            string name, password;
            if (parts[0].Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
            {
                if (parts.Length > 1)
                    name = Decode(parts[1]);
                else
                {
                    Reply(stream, "334 VXNlcm5hbWU6");
                    name = Decode(reader.ReadLine());
                }
                Reply(stream, "334 UGFzc3dvcmQ6");
                password = Decode(reader.ReadLine());
            }
            else if (parts[0].Equals("PLAIN", StringComparison.OrdinalIgnoreCase))
            {
                if (parts.Length < 2)
                    Reply(stream, "334 ");
                string[] plain = Decode(parts.Length > 1 ? parts[1] : reader.ReadLine()).Split('\0');
                if (plain.Length < 3) return null;
                name = plain[1];
                password = plain[2];
            }
            else
                return null;
            return Users.TryGetValue(name, out var expected) && expected == password ? name : null;
        }

        private static string Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64 ?? ""));
        }

        private static void Reply(Stream stream, params string[] lines)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(string.Join("\r\n", lines) + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }
    }
}
