using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SCADA.Comm
{
    /// <summary>
    /// Base of the socket links. A timer calls BeginConnect every second while the link is down;
    /// once GetNewSocket hands over a socket, OnConnected marks the link Connected and raises
    /// Connected. A stream socket is read by the receive loop a link starts in OnConnected
    /// (SocketReceived): while ReadBytes waits for a reply the bytes go to it, otherwise they are
    /// cut into frames by ResponseInfos and raised as DataReceived. A datagram socket is read by
    /// ReadBytes itself, one datagram per reply.
    /// </summary>
    public abstract class BaseSocketComm : IComm, INotifyPropertyChanged
    {
        private const int ReconnectInterval = 1000;
        private readonly object connectLock = new object();
        private readonly object readLock = new object();
        private readonly List<byte> receiveBuffer = new List<byte>();
        private readonly AutoResetEvent dataArrived = new AutoResetEvent(false);
        private readonly Timer reconnectTimer;
        private bool waitingReply;
        private bool isDisposed;
        private ConnectStates _ConnectState;

        protected BaseSocketComm(string ipAddress, int port, ProtocolType protocolType)
        {
            IPAddress = ipAddress;
            Port = port;
            reconnectTimer = new Timer(_ => Reconnect(), null, 100, ReconnectInterval);
        }

        #region 属性
        /// <summary>
        /// 设备 IP
        /// </summary>
        public string IPAddress { get; protected set; }

        /// <summary>
        /// 设备端口
        /// </summary>
        public int Port { get; protected set; }

        /// <summary>
        /// 本地端口,0 表示由系统分配
        /// </summary>
        public int LocalPort { get; set; }

        /// <summary>
        /// 响应超时(ms)
        /// </summary>
        public int RespondTimeOut { get; set; } = 2000;

        public IPEndPoint RemotePoint { get; protected set; }

        public IPEndPoint LocalPoint { get; protected set; }

        protected Socket Socket { get; set; }

        protected byte[] SocketBuff { get; set; } = new byte[4096];

        /// <summary>
        /// 已发送字节数
        /// </summary>
        public long SendCount { get; protected set; }

        /// <summary>
        /// 结束符(已被 ResponseInfos 取代)
        /// </summary>
        public List<CommEndFlag> EFs { get; set; }

        public List<ResponseInfo> ResponseInfos { get; set; } = new List<ResponseInfo>();

        public bool Simulated { get; set; }

        public bool IsPaused { get; private set; }

        public ConnectStates ConnectState
        {
            get { return _ConnectState; }
            protected set
            {
                if (value != _ConnectState)
                {
                    _ConnectState = value;
                    OnPropertyChanged(nameof(ConnectState));
                }
            }
        }

        public virtual string CommInfo
        {
            get
            {
                return ConnectState == ConnectStates.Connected && RemotePoint != null
                    ? $"{LocalPoint}->{RemotePoint}"
                    : $"{IPAddress}:{Port}";
            }
        }
        #endregion

        public event EventHandler Connected;
        public event EventHandler<DataReceivedEventArg> DataReceived;
        public event EventHandler CommInfoChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A new socket or null when the device cannot be reached yet.
        /// </summary>
        protected virtual Socket GetNewSocket()
        {
            return null;
        }

        private void Reconnect()
        {
            if (isDisposed || IsPaused || Simulated || ConnectState == ConnectStates.Connected)
            {
                return;
            }
            if (!Monitor.TryEnter(connectLock))
            {
                return;
            }
            try
            {
                BeginConnect();
            }
            catch (Exception ex)
            {
                ex.Print();
            }
            finally
            {
                Monitor.Exit(connectLock);
            }
        }

        internal virtual void BeginConnect()
        {
            lock (connectLock)
            {
                if (isDisposed || IsPaused || Simulated || Socket != null)
                {
                    return;
                }
                var socket = GetNewSocket();
                if (socket == null)
                {
                    ConnectState = ConnectStates.UnConnect;
                    return;
                }
                Socket = socket;
                OnConnected();
            }
        }

        public virtual void OnConnected()
        {
            ConnectState = ConnectStates.Connected;
            RemotePoint = Socket?.RemoteEndPoint as IPEndPoint;
            LocalPoint = Socket?.LocalEndPoint as IPEndPoint;
            OnPropertyChanged(nameof(CommInfo));
            try
            {
                Connected?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ex.Print();
            }
        }

        /// <summary>
        /// Called after the socket is lost and closed.
        /// </summary>
        public virtual void OnUnConnected()
        {
        }

        private void Disconnect(Socket socket)
        {
            lock (connectLock)
            {
                socket.SafeClose();
                if (socket != Socket)
                {
                    return;
                }
                Socket = null;
                ConnectState = ConnectStates.UnConnect;
                OnUnConnected();
            }
        }

        /// <summary>
        /// Receive callback; the state object is the socket being read.
        /// </summary>
        protected void SocketReceived(IAsyncResult ar)
        {
            var socket = (Socket)ar.AsyncState;
            try
            {
                int received = socket.EndReceive(ar);
                if (received <= 0)
                {
                    Disconnect(socket);
                    return;
                }
                List<DataReceivedEventArg> frames = null;
                lock (receiveBuffer)
                {
                    receiveBuffer.AddRange(SocketBuff.Take(received));
                    if (!waitingReply)
                    {
                        frames = CutFrames();
                    }
                }
                dataArrived.Set();
                foreach (var frame in frames ?? Enumerable.Empty<DataReceivedEventArg>())
                {
                    try
                    {
                        DataReceived?.Invoke(this, frame);
                    }
                    catch (Exception ex)
                    {
                        ex.Print();
                    }
                }
                socket.BeginReceive(SocketBuff, 0, SocketBuff.Length, SocketFlags.None, new AsyncCallback(SocketReceived), socket);
            }
            catch (Exception ex)
            {
                if (!isDisposed && !(ex is ObjectDisposedException))
                {
                    ScadaExtersion.PrintDebugLine($"{CommInfo} {ex.Message}");
                }
                Disconnect(socket);
            }
        }

        /// <summary>
        /// Cuts whole frames off the receive buffer by each template in turn; with no template the
        /// whole buffer is one frame.
        /// </summary>
        private List<DataReceivedEventArg> CutFrames()
        {
            var frames = new List<DataReceivedEventArg>();
            var responses = ResponseInfos?.ToList() ?? new List<ResponseInfo>();
            if (responses.Count == 0)
            {
                frames.Add(new DataReceivedEventArg { Comm = this, ReceivedData = receiveBuffer.GetAndRemoveRange(0, receiveBuffer.Count) });
                return frames;
            }
            foreach (var response in responses)
            {
                response.ReceiveBuffer = receiveBuffer;
                while (response.CheckResponseInfo(1, out int length))
                {
                    frames.Add(new DataReceivedEventArg { Comm = this, ReceivedData = receiveBuffer.GetAndRemoveRange(0, length), ResponseInfo = response });
                }
                response.ReceiveBuffer = null;
            }
            return frames;
        }

        public virtual bool SendBytes(IEnumerable<byte> bytes)
        {
            if (isDisposed || IsPaused || Simulated)
            {
                return false;
            }
            if (Socket == null)
            {
                BeginConnect();
            }
            var socket = Socket;
            if (socket == null)
            {
                return false;
            }
            var data = bytes.ToArray();
            try
            {
                if (socket.SocketType == SocketType.Dgram && !socket.Connected)
                {
                    socket.SendTo(data, new IPEndPoint(System.Net.IPAddress.Parse(IPAddress), Port));
                }
                else
                {
                    socket.Send(data);
                }
                SendCount += data.Length;
                return true;
            }
            catch (Exception ex)
            {
                ScadaExtersion.PrintDebugLine($"{CommInfo} {ex.Message}");
                Disconnect(socket);
                return false;
            }
        }

        public virtual List<byte> ReadBytes(IEnumerable<byte> cmd, ResponseInfo responseInfo)
        {
            if (isDisposed || IsPaused || Simulated)
            {
                return null;
            }
            if (Socket == null)
            {
                BeginConnect();
            }
            var response = responseInfo ?? ResponseInfos?.FirstOrDefault() ?? new ResponseInfo(ResponseType.UnKnown);
            lock (readLock)
            {
                var socket = Socket;
                if (socket == null)
                {
                    return null;
                }
                if (socket.SocketType == SocketType.Dgram)
                {
                    return ReadDatagram(socket, cmd);
                }
                lock (receiveBuffer)
                {
                    receiveBuffer.Clear();
                    waitingReply = true;
                }
                try
                {
                    dataArrived.Reset();
                    if (!SendBytes(cmd))
                    {
                        return null;
                    }
                    var deadline = DateTime.UtcNow.AddMilliseconds(RespondTimeOut);
                    while (true)
                    {
                        lock (receiveBuffer)
                        {
                            response.ReceiveBuffer = receiveBuffer;
                            bool complete = response.CheckResponseInfo(1, out int length);
                            response.ReceiveBuffer = null;
                            if (complete)
                            {
                                return receiveBuffer.GetAndRemoveRange(0, length);
                            }
                        }
                        var left = deadline - DateTime.UtcNow;
                        if (isDisposed || left <= TimeSpan.Zero || !dataArrived.WaitOne(left))
                        {
                            return null;
                        }
                    }
                }
                finally
                {
                    lock (receiveBuffer)
                    {
                        waitingReply = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sends cmd and returns the next datagram, or null when none came within the socket's
        /// receive time-out.
        /// </summary>
        private List<byte> ReadDatagram(Socket socket, IEnumerable<byte> cmd)
        {
            if (!SendBytes(cmd))
            {
                return null;
            }
            try
            {
                var buff = new byte[ushort.MaxValue];
                int received = socket.Receive(buff);
                return buff.Take(received).ToList();
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
            {
                return null;
            }
            catch (Exception ex)
            {
                ScadaExtersion.PrintDebugLine($"{CommInfo} {ex.Message}");
                Disconnect(socket);
                return null;
            }
        }

        /// <summary>
        /// 暂停通讯: no reads, sends or reconnects until Resume.
        /// </summary>
        public virtual void Pause()
        {
            IsPaused = true;
        }

        public virtual void Resume()
        {
            IsPaused = false;
        }

        /// <summary>
        /// 通道是否可用
        /// </summary>
        public virtual bool RouteOK()
        {
            return !IsPaused && ConnectState == ConnectStates.Connected;
        }

        protected void OnCommInfoChanged()
        {
            CommInfoChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual void Dispose()
        {
            isDisposed = true;
            reconnectTimer.Dispose();
            dataArrived.Set();
            var socket = Socket;
            if (socket != null)
            {
                Disconnect(socket);
            }
            ConnectState = ConnectStates.UnConnect;
        }
    }
}
