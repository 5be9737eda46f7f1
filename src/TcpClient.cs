/*
 * Wraps an HPSocket asynchronous TCP client that forwards data to the alarm centre. The
 * constructor stores ip, port and name and wires the socket events. Start overwrites the address
 * and port with Define.ForwardIp and Define.ForwardPort before connecting. Send reconnects through
 * the shared Define.TcpClient when it is marked disconnected, then sends on this instance's
 * socket. OnClose clears connState, so the next Send triggers a reconnect.
 */
using System;
using System.Drawing;
using System.Net.Sockets;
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
    /// <summary>
    /// Outbound connection to the alarm centre. connState and the lbAc label follow the connect,
    /// close and stop results; the label is set on the window's thread.
    /// </summary>
    public class TcpClient
    {
        /// <summary>
        /// Holds Connect's return value from Start. OnClose and a successful Stop set it to false.
        /// </summary>
        public bool connState { get; set; }
        public string tcpName { get; set; }
        public string ip { get; set; }

        public ushort port { get; set; }
        private readonly ITcpClient _client = new HPSocket.Tcp.TcpClient();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="i">IP</param>
        /// <param name="p">端口</param>
        /// <param name="name">名称</param>
        public TcpClient(string i, ushort p, string name)
        {
            ip = i; port = p; tcpName = name;
            _client.SocketBufferSize = 4096;  // 缓存大小
            // In async mode the connection outcome is reported later through the OnConnect and
            // OnClose callbacks.
            _client.Async = true;
            // The address and port set here are replaced in Start by Define.ForwardIp and
            // Define.ForwardPort.
            _client.Address = ip;
            _client.Port = port;
            _client.OnPrepareConnect += OnPrepareConnect;
            _client.OnConnect += OnConnect;
            _client.OnReceive += OnReceive;
            _client.OnClose += OnClose;
            _client.OnSend += OnSend;
        }

        /// <summary>
        /// 转发端口启动
        /// </summary>
        public void Start()
        {
            _client.Address = Define.ForwardIp;
            // ushort.Parse throws on a non-numeric or out-of-range port such as 70000. Start does
            // not catch this, but Send does.
            _client.Port = ushort.Parse(Define.ForwardPort);
            connState = _client.Connect();
            if (!connState)
            {
                Define.PrintEvent(string.Format("error code: {0}, error message: {1}",
                    _client.ErrorCode, _client.ErrorMessage));
                // BeginInvoke posts the label change to the window's thread, because Start can be
                // reached from Send on a worker thread.
                Define.lbAc.BeginInvoke(new Action(() =>
                {
                    Define.lbAc.Text = "Alarm Center ✖️";
                    Define.lbAc.ForeColor = Color.Red;
                }));
            }
            else
            {
                Define.lbAc.BeginInvoke(new Action(() =>
                {
                    Define.lbAc.Text = "Alarm Center ✔️";
                    Define.lbAc.ForeColor = Color.Green;
                }));
            }
        }
        /// <summary>
        /// Unlike Start, Stop sets the label directly, so it must be called on the window's thread.
        /// </summary>
        public void Stop()
        {
            if (!_client.Stop())
            {
                Define.PrintEvent(string.Format("error code: {0}, error message: {1}",
                    _client.ErrorCode, _client.ErrorMessage));
            }
            else
            {
                connState = false;
                Define.lbAc.Text = "Alarm Center ✖️";
                Define.lbAc.ForeColor = Color.Red;
            }
        }

        /// <summary>
        /// 销毁
        /// </summary>
        public void Dispose()
        {
            // The client is stopped before its native resources are released. The result of Stop
            // is ignored here.
            _client.Stop();
            _client.Dispose();
        }

        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool Send(byte[] data)
        {
            try {
                // Reconnects through the shared Define.TcpClient instance. Any exception from
                // Start, such as a bad port, is swallowed and the send is still attempted.
                if (!Define.TcpClient.connState) Define.TcpClient.Start();
            }
            catch { }
            // Returns the library's result for queuing the whole array.
            return _client.Send(data, data.Length);
        }

        private HandleResult OnPrepareConnect(IClient sender, IntPtr socket)
        {
            // Returning Ok lets the connection attempt continue.
            return HandleResult.Ok;
        }

        /// <summary>
        /// 连接成功
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        private HandleResult OnConnect(IClient sender)
        {
            Define.PrintEvent("Successfully connected to ( " + tcpName + " ) server!");
            return HandleResult.Ok;
        }

        private HandleResult OnSend(IClient sender, byte[] data)
        {
            return HandleResult.Ok;
        }

        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private HandleResult OnReceive(IClient sender, byte[] data)
        {
            // Data sent back by the alarm centre is accepted and discarded.
            return HandleResult.Ok;
        }

        /// <summary>
        /// 连接关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="socketOperation"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        private HandleResult OnClose(IClient sender, SocketOperation socketOperation, int errorCode)
        {
            // Callbacks run on socket threads, so the label is updated through BeginInvoke.
            Define.lbAc.BeginInvoke(new Action(() =>
            {
                Define.lbAc.Text = "Alarm Center ✖️";
                Define.lbAc.ForeColor = Color.Red;
            }));
            // With connState false, the next Send calls Start again.
            connState = false;
            Define.PrintEvent("Connect failed( "+ tcpName + string.Format(" ), socket operation: {0}, error code: {1}",
                socketOperation, errorCode));
            return HandleResult.Ok;
        }
    }
}
