/*
 * Converts an incoming ASCII frame into a receiver line and forwards it over Define.TcpClient.
 * ProtocolConver parses the account and the bracketed event data, and tracks accounts in
 * Define.DevInfos, sending an online line the first time an account appears. Frames that Handle
 * fails to send go to Define.QueueReSend, which ReSend drains in an endless loop, restarting the
 * client when it is disconnected.
 */
using System;
using System.Linq;
using System.Text;

namespace RalteTec
{
    public class Events
    {
        /// <summary>
        /// Any exception is logged with the raw bytes and the frame is dropped; this includes index
        /// errors from a bracket body that lacks a '|' or three space-separated fields.
        /// </summary>
        public static void Handle( byte[] data)
        {
            try
            {
                byte[] sendData = ProtocolConver(data);
                if (sendData == null)
                    return;
                sendData[sendData.Length - 1] = 0x14;
                if (!Define.TcpClient.Send(sendData))
                {
                    Define.QueueReSend.Enqueue(sendData);
                }
               
                
            }
            catch (Exception ex)
            {
                LogerHelper.CreateErrorLog(ex.Message + ex.StackTrace + "\r\n" + Define.PrintBytes(data));
            }
        }
        public static void ReSend()
        {
            System.Threading.Thread.Sleep(3000);
            while (true)
            {
                if (Define.QueueReSend.Count > 0)
                {
                    try
                    {
                        byte[] sendData = Define.QueueReSend.Dequeue();
                        if (!Define.TcpClient.connState)
                            Define.TcpClient.Start();
                        Define.TcpClient.Send(sendData);
                    }
                    catch (Exception ex)
                    {
                        Define.PrintEvent(ex.Message);
                    }
                }
            }

        }
        public static byte[] ProtocolConver(byte[] data)
        {
            string Sia = Encoding.ASCII.GetString(data);
            string Account = string.Empty;
            // Frames shorter than 13 characters are dropped, and the first 12 characters are
            // skipped before the markers are checked.
            if (Sia.Length < 13)
                return null;
            Sia = Sia.Substring(12);
            if (!Sia.Contains("#") || !Sia.Contains("[") || !Sia.Contains("]"))
                return null;
            // The account is the text between the first '#' and the next '['; for "#1234[" it is
            // "1234".
            Account = Sia.Split('#')[1].Split('[')[0];

            if (Define.Blacklist.Contains(Account))
                return null;
            var result = Define.DevInfos.Where(dev => dev.Account == Account).FirstOrDefault();
            if (result == null)
            {
                Define.DevInfos.Add(new DevInfo() { Account = Account, Heartbeat = DateTime.Now });
                string r = "5"+Define.ReceiveNum + Define.LineNum + " 18" + Account + Define.OnlineCode +"00000¶";
                Define.PrintEvent(r);
                byte[] result2 = Encoding.ASCII.GetBytes(r);
                result2[result2.Length - 1] = 0x14;
                Define.TcpClient.Send(result2);
            }
            else
            {
                if (Define.SaveHeartbeatLog == "1")
                    Define.PrintEvent(Account + "  heartbeat");
                result.Heartbeat =  DateTime.Now;
            }
            // The scan starts at byte 20 and keeps the last '[' before the first ']'. If there is
            // no ']', the end stays at the last byte. An empty or missing bracket body makes
            // ProtocolConver return null.
            int ifrom = 0, ito = data.Length - 1;
            for (int i = 20; i < data.Length; i++)
            {
                if (data[i] == '[')
                    ifrom = i;
                if (data[i] == ']')
                {
                    ito = i;
                    break;
                }
            }
            if (ito - 1 <= ifrom)
                return null;
            byte[] datac = new byte[ito - ifrom - 1];
            Array.Copy(data, ifrom + 1, datac, 0, datac.Length);
            string info = Encoding.ASCII.GetString(datac);
            var infoArray = info.Split('|');
            string InfoHex = infoArray[0];
            string[] infoArray1 = infoArray[1].Split(' ');
            string eventCode = infoArray1[0];
            // Example: the body "1234|1401 01 003" gives InfoHex "1234", event "E401", partition
            // "01" and zone "003", so the line ends " 181234E40101003".
            if (eventCode.StartsWith("1"))
                eventCode = "E" + eventCode.Substring(1);
            else if (eventCode.StartsWith("3"))
                eventCode = "R" + eventCode.Substring(1);
            string Partition = infoArray1[1];
            string Zone = infoArray1[2];
            if(string.IsNullOrEmpty(InfoHex))
                return null;
            // The "¶" is outside ASCII and encodes as one byte, which the code then overwrites
            // with 0x14.
            string receiverLine = "5" + Define.ReceiveNum + Define.LineNum + " 18" + InfoHex + eventCode + Partition + Zone + "¶";

            Define.PrintEvent(receiverLine);
            datac = Encoding.ASCII.GetBytes(receiverLine);
            datac[datac.Length - 1] = 0x14;
            return datac;
        }
    }
}
