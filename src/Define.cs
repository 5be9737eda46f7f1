using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;

namespace RalteTec
{
    /// <summary>
    /// 全局定义：共享的连接、队列、设置和界面控件
    /// </summary>
    public static class Define
    {
        /// <summary>
        /// 报警中心连接
        /// </summary>
        public static TcpClient TcpClient { get; set; }
        /// <summary>
        /// 发送失败、等待 Events.ReSend 重发的数据
        /// </summary>
        public static Queue<byte[]> QueueReSend = new Queue<byte[]>();
        public static List<DevInfo> DevInfos = new List<DevInfo>();
        /// <summary>
        /// 未过期的黑名单账号
        /// </summary>
        public static List<string> Blacklist = new List<string>();

        #region 设置（App.config appSettings）
        public static string DevPort = ConfigurationManager.AppSettings["DevPort"];
        public static string ForwardIp = ConfigurationManager.AppSettings["ForwardIp"];
        public static string ForwardPort = ConfigurationManager.AppSettings["ForwardPort"];
        public static string ReceiveNum = ConfigurationManager.AppSettings["ReceiveNum"];
        public static string LineNum = ConfigurationManager.AppSettings["LineNum"];
        public static string OnlineCode = ConfigurationManager.AppSettings["OnlineCode"];
        public static string SaveHeartbeatLog = ConfigurationManager.AppSettings["SaveHeartbeatLog"];
        #endregion

        #region 界面控件
        public static Label lbSia;
        public static Label lbAc;
        /// <summary>
        /// 事件记录
        /// </summary>
        public static TextBox tbEvent;
        #endregion

        /// <summary>
        /// Shows the line in the window's event log and writes it to the daily log; callable from
        /// any thread.
        /// </summary>
        public static void PrintEvent(string message)
        {
            string line = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]  " + message + "\r\n";
            if (tbEvent != null && tbEvent.IsHandleCreated)
                tbEvent.BeginInvoke(new Action(() => tbEvent.AppendText(line)));
            LogerHelper.CreateLogTxt(message);
        }

        /// <summary>
        /// 字节转十六进制文本，如 "0A 1F"
        /// </summary>
        public static string PrintBytes(byte[] data)
        {
            return BitConverter.ToString(data).Replace('-', ' ');
        }

        /// <summary>
        /// CRC-16 of SIA DC-09 (reflected polynomial 0xA001, initial value 0).
        /// </summary>
        public static ushort CRC16_2(byte[] data, int length)
        {
            ushort crc = 0;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
