// Stand-in for the HPSocket.Net package, which NuGet does not serve here: a small TCP server and
// client on System.Net.Sockets with only the members that src/TcpServer.cs and src/TcpClient.cs call.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace HPSocket
{
    public enum HandleResult { Ok, Error }

    public enum SocketOperation { Receive, Close }

    public delegate HandleResult ServerPrepareListenEventHandler(IServer sender, IntPtr listen);
    public delegate HandleResult ServerAcceptEventHandler(IServer sender, IntPtr connId, IntPtr client);
    public delegate HandleResult ServerDataEventHandler(IServer sender, IntPtr connId, byte[] data);
    public delegate HandleResult ServerCloseEventHandler(IServer sender, IntPtr connId, SocketOperation socketOperation, int errorCode);
    public delegate HandleResult ServerShutdownEventHandler(IServer sender);
    public delegate HandleResult ClientPrepareConnectEventHandler(IClient sender, IntPtr socket);
    public delegate HandleResult ClientConnectEventHandler(IClient sender);
    public delegate HandleResult ClientDataEventHandler(IClient sender, byte[] data);
    public delegate HandleResult ClientCloseEventHandler(IClient sender, SocketOperation socketOperation, int errorCode);

    public interface IServer
    {
        string Address { get; set; }
        ushort Port { get; set; }
        bool GetRemoteAddress(IntPtr connId, out string ip, out ushort port);
    }

    public interface IClient
    {
    }
}

namespace HPSocket.Tcp
{
    public interface ITcpServer : IServer
    {
        uint SocketBufferSize { get; set; }
        uint MaxConnectionCount { get; set; }
        uint KeepAliveTime { get; set; }
        int WorkerThreadCount { get; set; }
        bool IsMarkSilence { get; set; }
        int ErrorCode { get; }
        event ServerPrepareListenEventHandler OnPrepareListen;
        event ServerAcceptEventHandler OnAccept;
        event ServerDataEventHandler OnReceive;
        event ServerDataEventHandler OnSend;
        event ServerCloseEventHandler OnClose;
        event ServerShutdownEventHandler OnShutdown;
        bool Start();
        Task<bool> StopAsync();
        Task<bool> WaitAsync(int milliseconds);
        bool Send(IntPtr connId, byte[] data, int length);
        bool Disconnect(IntPtr connId, bool force);
        bool DisconnectSilenceConnections(uint period, bool force);
    }

    public interface ITcpClient : IClient
    {
        string Address { get; set; }
        ushort Port { get; set; }
        uint SocketBufferSize { get; set; }
        bool Async { get; set; }
        int ErrorCode { get; }
        string ErrorMessage { get; }
        event ClientPrepareConnectEventHandler OnPrepareConnect;
        event ClientConnectEventHandler OnConnect;
        event ClientDataEventHandler OnReceive;
        event ClientDataEventHandler OnSend;
        event ClientCloseEventHandler OnClose;
        bool Connect();
        bool Send(byte[] data, int length);
        bool Stop();
        void Dispose();
    }

    /// <summary>
    /// 服务端：每个连接一个接收线程，连接号从 1 递增
    /// </summary>
    public class TcpServer : ITcpServer
    {
        private class Connection
        {
            public Socket Socket;
            public IPEndPoint Remote;
            public DateTime LastActive = DateTime.Now;
        }

        private readonly ConcurrentDictionary<IntPtr, Connection> _connections = new ConcurrentDictionary<IntPtr, Connection>();
        private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim(false);
        private Socket _listener;
        private long _lastConnId;

        public string Address { get; set; }
        public ushort Port { get; set; }
        public uint SocketBufferSize { get; set; } = 4096;
        /// <summary>
        /// MaxConnectionCount, KeepAliveTime and WorkerThreadCount are stored but never read in
        /// this stub, so no connection limit, keep-alive or worker count takes effect. The
        /// library's server applies them when it starts.
        /// </summary>
        public uint MaxConnectionCount { get; set; }
        public uint KeepAliveTime { get; set; }
        public int WorkerThreadCount { get; set; }
        public bool IsMarkSilence { get; set; }
        public int ErrorCode { get; private set; }

        public event ServerPrepareListenEventHandler OnPrepareListen;
        public event ServerAcceptEventHandler OnAccept;
        public event ServerDataEventHandler OnReceive;
        public event ServerDataEventHandler OnSend;
        public event ServerCloseEventHandler OnClose;
        public event ServerShutdownEventHandler OnShutdown;

        public bool Start()
        {
            var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                listener.Bind(new IPEndPoint(IPAddress.Parse(Address), Port));
                OnPrepareListen?.Invoke(this, listener.Handle);
                listener.Listen(100);
            }
            catch (SocketException ex)
            {
                ErrorCode = (int)ex.SocketErrorCode;
                listener.Close();
                return false;
            }
            _listener = listener;
            _stopped.Reset();
            new System.Threading.Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
            return true;
        }

        private void AcceptLoop(Socket listener)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.Accept();
                }
                catch (Exception)
                {
                    return;
                }
                var connId = (IntPtr)Interlocked.Increment(ref _lastConnId);
                var conn = new Connection { Socket = socket, Remote = (IPEndPoint)socket.RemoteEndPoint };
                _connections[connId] = conn;
                if (OnAccept?.Invoke(this, connId, socket.Handle) == HandleResult.Error)
                {
                    _connections.TryRemove(connId, out conn);
                    socket.Close();
                    continue;
                }
                new System.Threading.Thread(() => ReceiveLoop(connId, conn)) { IsBackground = true }.Start();
            }
        }

        private void ReceiveLoop(IntPtr connId, Connection conn)
        {
            var buffer = new byte[SocketBufferSize];
            int errorCode = 0;
            try
            {
                int count;
                while ((count = conn.Socket.Receive(buffer)) > 0)
                {
                    if (IsMarkSilence)
                        conn.LastActive = DateTime.Now;
                    var data = new byte[count];
                    Buffer.BlockCopy(buffer, 0, data, 0, count);
                    OnReceive?.Invoke(this, connId, data);
                }
            }
            catch (SocketException ex)
            {
                errorCode = (int)ex.SocketErrorCode;
            }
            catch (ObjectDisposedException)
            {
            }
            OnClose?.Invoke(this, connId, errorCode == 0 ? SocketOperation.Close : SocketOperation.Receive, errorCode);
            _connections.TryRemove(connId, out conn);
            conn.Socket.Close();
        }

        public bool GetRemoteAddress(IntPtr connId, out string ip, out ushort port)
        {
            Connection conn;
            bool found = _connections.TryGetValue(connId, out conn);
            ip = found ? conn.Remote.Address.ToString() : null;
            port = found ? (ushort)conn.Remote.Port : (ushort)0;
            return found;
        }

        public bool Send(IntPtr connId, byte[] data, int length)
        {
            Connection conn;
            if (!_connections.TryGetValue(connId, out conn))
                return false;
            try
            {
                conn.Socket.Send(data, 0, length, SocketFlags.None);
            }
            catch (Exception)
            {
                return false;
            }
            OnSend?.Invoke(this, connId, data);
            return true;
        }

        /// <summary>
        /// 关闭连接；接收线程随之结束并触发 OnClose
        /// </summary>
        public bool Disconnect(IntPtr connId, bool force)
        {
            Connection conn;
            if (!_connections.TryGetValue(connId, out conn))
                return false;
            try
            {
                conn.Socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            return true;
        }

        public bool DisconnectSilenceConnections(uint period, bool force)
        {
            if (!IsMarkSilence)
                return false;
            foreach (var pair in _connections)
            {
                if ((DateTime.Now - pair.Value.LastActive).TotalMilliseconds > period)
                    Disconnect(pair.Key, force);
            }
            return true;
        }

        public Task<bool> StopAsync()
        {
            var listener = Interlocked.Exchange(ref _listener, null);
            if (listener == null)
                return Task.FromResult(false);
            listener.Close();
            foreach (var connId in _connections.Keys)
                Disconnect(connId, true);
            OnShutdown?.Invoke(this);
            _stopped.Set();
            return Task.FromResult(true);
        }

        public Task<bool> WaitAsync(int milliseconds)
        {
            return Task.Run(() => _stopped.Wait(milliseconds));
        }
    }

    /// <summary>
    /// 客户端：同步连接，连接成功后由接收线程读取，对端断开时触发 OnClose
    /// </summary>
    public class TcpClient : ITcpClient
    {
        private Socket _socket;

        public string Address { get; set; }
        public ushort Port { get; set; }
        public uint SocketBufferSize { get; set; } = 4096;
        /// <summary>
        /// Async is stored but never read: Connect always blocks until the socket connects or fails
        /// and returns the outcome. In the library, an asynchronous Connect returns at once and
        /// reports the outcome through OnConnect or OnClose.
        /// </summary>
        public bool Async { get; set; }
        public int ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }

        public event ClientPrepareConnectEventHandler OnPrepareConnect;
        public event ClientConnectEventHandler OnConnect;
        public event ClientDataEventHandler OnReceive;
        public event ClientDataEventHandler OnSend;
        public event ClientCloseEventHandler OnClose;

        public bool Connect()
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                OnPrepareConnect?.Invoke(this, socket.Handle);
                socket.Connect(Address, Port);
            }
            catch (SocketException ex)
            {
                ErrorCode = (int)ex.SocketErrorCode;
                ErrorMessage = ex.Message;
                socket.Close();
                return false;
            }
            Interlocked.Exchange(ref _socket, socket)?.Close();
            OnConnect?.Invoke(this);
            new System.Threading.Thread(() => ReceiveLoop(socket)) { IsBackground = true }.Start();
            return true;
        }

        private void ReceiveLoop(Socket socket)
        {
            var buffer = new byte[SocketBufferSize];
            int errorCode = 0;
            try
            {
                int count;
                while ((count = socket.Receive(buffer)) > 0)
                {
                    var data = new byte[count];
                    Buffer.BlockCopy(buffer, 0, data, 0, count);
                    OnReceive?.Invoke(this, data);
                }
            }
            catch (SocketException ex)
            {
                errorCode = (int)ex.SocketErrorCode;
            }
            catch (ObjectDisposedException)
            {
            }
            // Stop 已清空 _socket 时不再报告关闭
            if (Interlocked.CompareExchange(ref _socket, null, socket) == socket)
            {
                socket.Close();
                OnClose?.Invoke(this, errorCode == 0 ? SocketOperation.Close : SocketOperation.Receive, errorCode);
            }
        }

        public bool Send(byte[] data, int length)
        {
            var socket = _socket;
            if (socket == null)
            {
                ErrorMessage = "Not connected";
                return false;
            }
            try
            {
                socket.Send(data, 0, length, SocketFlags.None);
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
            OnSend?.Invoke(this, data);
            return true;
        }

        public bool Stop()
        {
            var socket = Interlocked.Exchange(ref _socket, null);
            if (socket != null)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                }
                socket.Close();
            }
            return true;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}

namespace HPSocket.Thread
{
    public enum RejectedPolicy { WaitFor }

    /// <summary>
    /// 线程池：本程序只启动、等待和停止它，不向其中投递任务
    /// </summary>
    public class ThreadPool
    {
        private readonly ManualResetEventSlim _stopped = new ManualResetEventSlim(true);

        /// <summary>
        /// threadCount and rejectedPolicy are ignored and no worker threads are created, unlike the
        /// library's pool, which starts that many threads. StopAsync below also signals at once and
        /// ignores its timeout.
        /// </summary>
        public bool Start(int threadCount, RejectedPolicy rejectedPolicy)
        {
            _stopped.Reset();
            return true;
        }

        public Task<bool> WaitAsync(int milliseconds)
        {
            return Task.Run(() => _stopped.Wait(milliseconds));
        }

        public Task<bool> StopAsync(int milliseconds)
        {
            _stopped.Set();
            return Task.FromResult(true);
        }
    }
}
