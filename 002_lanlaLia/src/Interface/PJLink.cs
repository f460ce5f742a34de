/*
 * Queries and controls a projector over TCP port 4352 with PJLink ASCII commands of the form
 * "%1XXXX param\r". Each public method sends one command through Read (queries) or Write (mute
 * setting). Both open a new connection, read the message the device sends on connect, send the
 * command and read one reply. The public method then takes the text after '=' and maps it to a
 * numeric code or a message string. Only the host name is kept between calls, and each call blocks
 * its thread for up to five seconds plus short sleeps.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace lanlaLia.Interface
{
    class PJLink
    {
        /// <summary>
        /// Host used for every new connection; it is set only by the constructor.
        /// </summary>
        private string _Hostname;
        public PJLink(string Hostname)
        {
            _Hostname = Hostname;
        }

        #region PJLink 명령어

        /// <summary>
        /// Returns the raw reply, prefix and trailing CR included, such as "%1POWR=1\r". Returns
        /// null on a connect timeout, a failed connect or any exception while reading or writing;
        /// exceptions are only logged to the console. At most 256 bytes are taken, in a single Read
        /// call.
        /// </summary>
        private string Read(string message)
        {
            var client = new TcpClient();
            WaitHandle connectionHandle = null;
            try
            {
                var result = client.BeginConnect(_Hostname, 4352, null, null);
                connectionHandle = result.AsyncWaitHandle;
                // If the connect has not finished within 5 seconds, the client is closed and null
                // is returned.
                if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5), false))
                {
                    client.Close();
                    return null;
                }

                // EndConnect throws when the connect failed, which the catch below turns into
                // null.
                client.EndConnect(result);
            }
            catch (Exception e)
            {
                Console.WriteLine("PJLink exception: {0}", e.Message);
                return null;
            }
            finally
            {
                // Runs on every path, including the early returns, so the wait handle is always
                // released.
                if (connectionHandle != null)
                    connectionHandle.Close();
            }


            if (client.Connected)
            {
                try
                {
                    byte[] data = new byte[256];

                    // The 100 ms pause gives the device time to send before the blocking Read.
                    Thread.Sleep(100);
                    // This first reply is only consumed; responseData is overwritten by the
                    // command's reply below.
                    int bytes = client.GetStream().Read(data, 0, data.Length);
                    string responseData = string.Empty;
                    responseData = Encoding.ASCII.GetString(data, 0, bytes);

                    // The message must already end with "\r"; every caller includes it.
                    byte[] msg = Encoding.ASCII.GetBytes(message);
                    client.GetStream().Write(msg, 0, msg.Length);
                    Thread.Sleep(100);
                    bytes = client.GetStream().Read(data, 0, data.Length);
                    responseData = Encoding.ASCII.GetString(data, 0, bytes);

                    client.Close();
                    return responseData;
                }
                catch (Exception e)
                {
                    Console.WriteLine("PJLink exception: {0}", e.Message);
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Unlike Read, this trims the reply itself and returns only the text after '='. It returns
        /// "ERR3" when there is no '=' and null on a connect timeout or connect failure. The reads
        /// and writes after connecting are outside any try, so their exceptions reach the caller,
        /// and SetMuteState catches them.
        /// </summary>
        private string Write(string message)
        {
            var client = new TcpClient();

            var result = client.BeginConnect(_Hostname, 4352, null, null);
            WaitHandle connectionHandle = result.AsyncWaitHandle;

            try
            {

                if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5), false))
                {
                    client.Close();
                    return null;
                }

                client.EndConnect(result);
            }
            catch (Exception e)
            {
                Console.WriteLine("PJLink exception: {0}", e.Message);
                return null;
            }
            finally
            {
                connectionHandle.Close();
            }

            if (client.Connected)
            {
                byte[] data = new byte[256];

                int bytes = client.GetStream().Read(data, 0, data.Length);
                string responseData = string.Empty;
                responseData = Encoding.ASCII.GetString(data, 0, bytes);

                byte[] msg = Encoding.ASCII.GetBytes(message);
                client.GetStream().Write(msg, 0, msg.Length);
                // Waits 200 ms here, where Read waits 100 ms.
                Thread.Sleep(200);
                bytes = client.GetStream().Read(data, 0, data.Length);
                responseData = Encoding.ASCII.GetString(data, 0, bytes);

                client.Close();
                // Example: "%1AVMT=OK\r" has '=' at index 6, so Substring(7) gives "OK\r", and
                // trimming leaves "OK".
                int index = responseData.IndexOf('=');

                if (index == -1)
                    return "ERR3";
                else
                {
                    string outputRead = responseData.Substring(index + 1).TrimEnd('\r', '\n');
                    Console.WriteLine(outputRead);
                    return outputRead;
                }
            }
            else
                return null;
        }
        #endregion

        /// <summary>
        /// Returns 0 to 3 for the matching reply digit and 5 for ERR4. It returns 4 for no reply, a
        /// missing '=', ERR3 or any other text. Example: "%1POWR=1\r" becomes "1" and returns 1.
        /// </summary>
        public int ReadPowerState()  // 전원
        {
            string outputRead = Read("%1POWR ?\r");
            if (outputRead == null)
                return 4;

            int index = outputRead.IndexOf('=');

            if (index == -1)
                return 4;

            outputRead = outputRead.Substring(index + 1).TrimEnd('\r', '\n');
            Console.WriteLine(outputRead);

            switch (outputRead)
            {
                case "0":
                    return 0;

                case "1":
                    return 1;

                case "2":
                    return 2;

                case "3":
                    return 3;

                case "ERR3":
                    return 4;

                case "ERR4":
                    return 5;
            }

            return 4;

        }

        /// <summary>
        /// Returns the two-digit reply as its integer value (10, 11, 20, 21, 30 or 31) and 51 for
        /// ERR4. It returns 41 for no reply, a missing '=', ERR3 or any other text.
        /// </summary>
        public int ReadMuteState()  // Mute
        {
            string outputRead = Read("%1AVMT ?\r");
            if (outputRead == null)
                return 41;

            int index = outputRead.IndexOf('=');

            if (index == -1)
                return 41;

            outputRead = outputRead.Substring(index + 1).TrimEnd('\r', '\n');

            switch (outputRead)
            {
                case "10":
                    return 10;

                case "11":
                    return 11;

                case "20":
                    return 20;

                case "21":
                    return 21;

                case "30":
                    return 30;

                case "31":
                    return 31;

                case "ERR3":
                    return 41;

                case "ERR4":
                    return 51;
            }

            return 41;
        }

        /// <summary>
        /// errors is always assigned and stays six zero bytes on every failure path. The method
        /// returns 3 for no reply, a missing '=' or ERR3, and 4 for ERR4. Otherwise it returns 2 if
        /// any of the first six characters is '1' or '2', and 0 if none is.
        /// </summary>
        public int ReadErrorState(out byte[] errors) // 에러상태 확인
        {

            errors = new byte[6];
            string outputRead = Read("%1ERST ?\r");

            if (outputRead == null)
                return 3;

            int index = outputRead.IndexOf('=');

            if (index == -1)
                return 3;

            outputRead = outputRead.Substring(index + 1).TrimEnd('\r', '\n');

            switch (outputRead)
            {
                case "ERR3":
                    return 3;

                case "ERR4":
                    return 4;

                default:
                    // errors is replaced by the reply's ASCII bytes, so its length follows the
                    // reply.
                    errors = Encoding.ASCII.GetBytes(outputRead);
                    bool bFanerror = false;

                    for (int i = 0; i < 6; i++)
                    {
                        // Subtracting 0x30 turns an ASCII digit into its value. Example: "000100"
                        // has '1' at index 3, so the method returns 2.
                        if (errors[i] - 0x30 == 2 || errors[i] - 0x30 == 1)
                        {
                            bFanerror = true;
                            break;
                        }
                    }
                    if (bFanerror)
                        return 2;

                    break;
            }

            return 0;
        }

        /// <summary>
        /// lampno is 1-based and at most 8. -2 means out of range or beyond the lamps reported, -1
        /// no reply or hours that are not a number (ERR1/ERR2), -3 ERR3, -4 ERR4.
        /// </summary>
        public int ReadLampHours(int lampno) // 램프시간 조회
        {

            if (lampno > 8 || lampno <= 0)
                return -2;

            string outputRead = Read("%1LAMP ?\r");

            if (outputRead == null)
                return -1;

            int index = outputRead.IndexOf('=');

            if (index == -1)
                return -1;

            outputRead = outputRead.Substring(index + 1).TrimEnd('\r', '\n');

            switch (outputRead)
            {
                case "ERR3":
                    return -3;

                case "ERR4":
                    return -4;

                default:
                    // The reply is pairs of "hours status" separated by spaces, so the count is
                    // (spaces + 1) / 2. Example: "1200 1 300 0" has 3 spaces, giving 2 lamps.
                    int lamps = outputRead.Split(' ').Length - 1;
                    lamps = (lamps + 1) / 2;

                    // A reply with no space, such as "1200", gives 0 here and is counted as one
                    // lamp. An empty reply returns -1.
                    if (lamps == 0)
                    {
                        if (outputRead.Length == 0)
                            return -1;
                        lamps++;
                    }

                    if (lampno > lamps)
                        return -2;
                    else
                    {
                        string[] outputs = outputRead.Split(' ');
                        int hours;
                        // Lamp n's hours sit at index 2(n-1). Example: lamp 2 in "1200 1 300 0"
                        // reads index 2, "300".
                        if (!int.TryParse(outputs[(lampno - 1) * 2], out hours))
                            return -1;
                        return hours;
                    }
            }
        }

        /// <summary>
        /// Returns "N/A" when there is no reply or no '='. Otherwise it returns the text after '=',
        /// with ERR3 and ERR4 passed through as the same strings.
        /// </summary>
        public string ReadProjectorName() // 프로젝터 이름
        {
            string outputRead = Read("%1NAME ?\r");

            if (outputRead == null)
                return "N/A";

            int index = outputRead.IndexOf('=');
            if (index == -1)
                return "N/A";

            outputRead = outputRead.Substring(index + 1).TrimEnd('\r', '\n');

            switch (outputRead)
            {
                case "ERR3":
                    return "ERR3";

                case "ERR4":
                    return "ERR4";
            }

            return outputRead;
        }

        /// <summary>
        /// Only codes 10, 11, 20, 21, 30 and 31 are sent; any other code is rejected before a
        /// connection is made. "Set command OK" comes back only for an "OK" reply, and ERR1 or ERR2
        /// give "Not supported command". Every other outcome gives "Projector is busy", including
        /// null, an exception or an unknown reply.
        /// </summary>
        public string SetMuteState(int cmd) // Mute 상태 설정
        {
            string acmd;
            switch (cmd)
            {
                case 10:
                    acmd = "10";
                    break;
                case 11:
                    acmd = "11";
                    break;
                case 20:
                    acmd = "20";
                    break;
                case 21:
                    acmd = "21";
                    break;
                case 30:
                    acmd = "30";
                    break;
                case 31:
                    acmd = "31";
                    break;
                default:
                    return "Not supported command";
            }

            string outputRead;
            try
            {
                // Catches the exceptions that Write lets through from its stream reads and writes.
                outputRead = Write("%1AVMT " + acmd + "\r");
            }
            catch (Exception e)
            {
                Console.WriteLine("PJLink exception: {0}", e.Message);
                return "Projector is busy";
            }

            if (outputRead == null)
                return "Projector is busy";

            switch (outputRead)
            {
                case "OK":
                    return "Set command OK";
                case "ERR1":
                    return "Not supported command";
                case "ERR2":
                    return "Not supported command";
                case "ERR3":
                    return "Projector is busy";
                case "ERR4":
                    return "Projector is busy";
            }

            return "Projector is busy";
        }

    }
}
