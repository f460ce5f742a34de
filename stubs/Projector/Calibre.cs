// Stand-in for the Calibre LED wall controller's text port (30000 on a real device), as lanlaLia's
// AsyncCalibre speaks it: one command a line ending in CRLF ("sys read_revision", "get on",
// "read mac", "set <name> <number>", "get <name>"); a query is answered "OK,<value>", a set "OK",
// an empty line (the prompt read) "OK" and anything else "F", each ending in CRLF.
using System.Net.Sockets;

namespace Projector
{
    static class Calibre
    {
        public static void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new System.IO.BufferedStream(stream);
            string line;
            while ((line = Program.ReadLine(reader, '\n')) != null)
            {
                string reply = Answer(line.Trim());
                Program.Log("Calibre", line, reply);
                Program.Write(stream, reply + "\r\n");
            }
        }

        private static string Answer(string line)
        {
            var d = Program.Device;
            string[] words = line.Split(' ');
            lock (d.Lock)
            {
                if (line == "")
                    return "OK";
                if (line == "sys read_revision")
                    return "OK," + d.Version;
                if (line == "get on")
                    return "OK," + (d.PowerOn ? "1" : "0");
                if (line == "read mac")
                    return "OK," + d.Mac;
                if (words.Length == 3 && words[0] == "set" && int.TryParse(words[2], out _))
                {
                    d.Settings["calibre " + words[1]] = words[2];
                    return "OK";
                }
                if (words.Length == 2 && words[0] == "get" && d.Settings.TryGetValue("calibre " + words[1], out var value))
                    return "OK," + value;
                return "F";
            }
        }
    }
}
