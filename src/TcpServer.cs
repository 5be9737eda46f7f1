/*
 * Runs an HPSocket TCP listener for SIA alarm devices on Define.DevPort. Each received chunk goes
 * to a .NET thread-pool work item, which checks the frame's length and marker bytes. Valid frames
 * get an ACK built by AckRes and are passed to Events.Handle, while invalid ones close the
 * connection. A repeating timer drops silent connections. Start sets lbSia directly, so it must
 * run on the window's thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Collections.Concurrent;
using HPSocket;
using HPSocket.Tcp;
using HPSocket.Thread;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace RalteTec
{
    public class TcpServer
    {
        public ushort port { get; set; }

        private readonly HPSocket.Thread.ThreadPool _threadPool = new HPSocket.Thread.ThreadPool();
        public readonly ITcpServer _server = new HPSocket.Tcp.TcpServer();
        /// <summary>
        /// The interval is 2 * 60 * 1000 = 120000 ms, so the timer fires every two minutes.
        /// </summary>
        private readonly Timer aTimer = new Timer(2 * 60 * 1000);

        public TcpServer(ushort p)
        {
            port = p;
            _server.SocketBufferSize = 4096;    // 缓存大小

            _server.MaxConnectionCount = 30000; // 允许的最大连接个数
            _server.Address = "0.0.0.0";
            _server.Port = port;
            _server.OnPrepareListen += OnPrepareListen;
            _server.OnAccept += OnAccept;
            _server.OnReceive += OnReceive;
            _server.OnClose += OnClose;
            _server.OnShutdown += OnShutdown;
            _server.OnSend += _server_OnSend;

            _server.KeepAliveTime = 60 * 1000;
            _server.WorkerThreadCount = 4;
            // Silence marking must be on for DisconnectSilenceConnections to find idle
            // connections.
            _server.IsMarkSilence = true;   // 允许使用此方式进行管理
            if (!_threadPool.Start(4, RejectedPolicy.WaitFor)) //2016-08-08 初始化线程池
            {
            }
            // 不活动的时间（单位：毫秒）
            aTimer.Elapsed += new ElapsedEventHandler((object o, ElapsedEventArgs e) =>
            {
                // Connections with no traffic for 180000 ms are dropped. Because the check runs
                // every 120000 ms, an idle connection can survive up to about 300000 ms.
                _server.DisconnectSilenceConnections(3 * 60 * 1000, true);
            });
            aTimer.AutoReset = true;
            // Enabling the timer here starts the silence checks at construction, before Start is
            // called.
            aTimer.Enabled = true;
        }

        #region 启动Listen，并启动线程池

        /// <summary>
        /// Listen构造完成
        /// </summary>
        private HandleResult OnPrepareListen(IServer sender, IntPtr listen)
        {
            Define.PrintEvent(string.Format("Sia listen( {0}:{1} )", sender.Address, sender.Port));
            return HandleResult.Ok;
        }

        /// <summary>
        /// 接受客户端
        /// </summary>
        private HandleResult OnAccept(IServer sender, IntPtr connId, IntPtr client)
        {
            string ip;
            ushort port;
            // Returning Error when the remote address cannot be read rejects the connection.
            if (!sender.GetRemoteAddress(connId, out ip, out port))
            {
                return HandleResult.Error;
            }
            return HandleResult.Ok;
        }

        private HandleResult OnReceive(IServer sender, IntPtr connId, byte[] data)
        {
            string ip; ushort port;
            // Handing the data to receiveHandler lets the socket callback return at once.
            sender.GetRemoteAddress(connId, out ip, out port); receiveHandler(connId, data);
            return HandleResult.Ok;
        }
        private void receiveHandler(IntPtr connId, byte[] data)
        {
            
            // Each chunk becomes its own work item, so frames from one connection can be processed
            // concurrently and out of arrival order.
            System.Threading.ThreadPool.QueueUserWorkItem((_) =>
            {
                int length = data.Length;
                // Each received chunk is checked as one complete frame. Under 20 or over 200
                // bytes, the connection is closed.
                if (length > 200 || length < 20)
                {
                    _server.Disconnect(connId, true);
                }
                else if (data[0] != 0x0A || data[length - 1] != 0x0D || data[length - 5] != 0x32 || data[length - 4] != 0x30)
                {
                    // A frame must start with LF (0x0A), end with CR (0x0D), and hold ASCII
                    // '2','0' five and four bytes from the end. For a 30-byte frame those are
                    // indexes 25 and 26.
                    _server.Disconnect(connId, true);
                }
                else
                {
                    //echo
                    byte[] ress = AckRes();
                    // The ACK is sent before Events.Handle, so the device is answered however long
                    // handling takes.
                    _server.Send(connId, ress, ress.Length);
         
                    // Events.Handle receives the raw frame, including its LF and CR bytes.
                    Events.Handle(data);

                }
            });
        }
        /// <summary>
        /// 返回SIA包
        /// </summary>
        /// <returns></returns>
        private byte[] AckRes()
        {
            // The body is a fixed 23-character prefix plus the 19-character timestamp, 42 bytes in
            // total.
            string head = "\"ACK\"0001R0L0#000001[]_" + DateTime.Now.ToString("HH:mm:ss,MM-dd-yyyy"); 
            byte[] data = Encoding.ASCII.GetBytes(head);
            // On a little-endian machine crc[0] is the low byte, so adding crc[1] then crc[0]
            // writes the 16-bit value high byte first.
            byte[] crc = BitConverter.GetBytes(Define.CRC16_2(data, data.Length));
            // "x2" yields lowercase hex, so a 42-byte body becomes "2a". Only the first two digits
            // are used.
            byte[] length = Encoding.ASCII.GetBytes(data.Length.ToString("x2"));
            List<byte> pk = new List<byte>();
            // The packet is laid out as LF, two CRC bytes, ASCII '0','0', two length digits, the
            // body, and a final CR.
            pk.Add(0x0a); pk.Add(crc[1]); pk.Add(crc[0]); pk.Add(0x30); pk.Add(0x30); pk.Add(length[0]); pk.Add(length[1]);
            pk.AddRange(data); pk.Add(0x0d);
            return pk.ToArray();
        }
        private HandleResult OnClose(IServer sender, IntPtr connId, SocketOperation socketOperation, int errorCode)
        {
            string ip;
            ushort port;
            sender.GetRemoteAddress(connId, out ip, out port);
            return HandleResult.Ok;
        }

        /// <summary>
        /// 监听器关闭时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private HandleResult OnShutdown(IServer sender)
        {
            return HandleResult.Ok;
        }

        private HandleResult _server_OnSend(IServer sender, IntPtr connId, byte[] data)
        {
            return HandleResult.Ok;
        }

        #endregion

        public bool Send(IntPtr connId, byte[] data)
        {
            // Sends the whole array to one connection and returns the library's result.
            return _server.Send(connId, data, data.Length);
        }

        public void Start()
        {
            try
            {
                #region 启动监听

                // A bad Define.DevPort makes ushort.Parse throw, and the catch below marks the
                // listener red.
                _server.Port = ushort.Parse(Define.DevPort);

                if (!_server.Start())
                {
                    Define.PrintEvent(string.Format("Sia listen error code: {0}, error message: Port is already occupied",
                        _server.ErrorCode));
                    // The label is set directly, so Start must run on the window's thread.
                    Define.lbSia.Text = "SIA listen ✖️";
                    Define.lbSia.ForeColor = Color.Red;
                    return;
                }

                Define.lbSia.Text = "SIA listen ✔️";
                Define.lbSia.ForeColor = Color.Green;

                _threadPool.WaitAsync(-1);
                _server.WaitAsync(-1);
                #endregion
            }
            catch (Exception ex)
            {
                Define.lbSia.Text = "SIA listen ✖️";
                Define.lbSia.ForeColor = Color.Red;
                // Any failure during startup stops both the pool and the server.
                _threadPool.StopAsync(-1);
                _server.StopAsync();
            }
        }

        public void Stop()
        {
            try
            {
                try
                {
                    // Any exception from the label change or the stop calls is swallowed by the
                    // inner catch.
                    Define.lbSia.Text = "SIA listen ✖️";
                    Define.lbSia.ForeColor = Color.Red;
                    _threadPool.StopAsync(-1);
                    _server.StopAsync();
                }
                catch (Exception ex)
                {
                }
            }
            finally
            {
            }
        }

    }
}
