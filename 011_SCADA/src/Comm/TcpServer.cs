/*
 * Listens on one local TCP port and keeps one Session per connected client, keyed by the client's
 * "ip:port" endpoint string. The constructor checks the port and then retries starting the
 * listener. Each accepted connection re-arms the accept on a background task. A new session either
 * wakes a subscribed TcpServerComm or gets a zero-byte receive so the server reads it itself.
 * Received bytes collect in the session buffer and are cut into frames by cloned ResponseInfo
 * templates, raising DataReceived once per frame. A comm that claims a socket through GetSocket
 * and Register sets IsUsed, and from then on SocketReceived stops reading that session.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SCADA.Comm
{
    public class TcpServer: IDisposable
    {
        /// <summary>
        /// The key is RemoteEndPoint.ToString(), i.e. "ip:port". GetSocket's prefix and exact
        /// matches depend on this exact form.
        /// </summary>
        private ConcurrentDictionary<string, Session> Session { get; } = new ConcurrentDictionary<string, Session>();
        private readonly List<SocketSessionInfo> SessionInfos = new List<SocketSessionInfo>();
        /// <summary>
        /// Holds one entry per session while its buffer is being parsed. A failed TryAdd keeps two
        /// parses of the same session from running at once.
        /// </summary>
        System.Collections.Concurrent.ConcurrentDictionary<string, ResponseInfo> ReceivingSessionResponseInfo = new System.Collections.Concurrent.ConcurrentDictionary<string, ResponseInfo>();
        /// <summary>
        /// These are templates only; each session receives its own clones.
        /// </summary>
        List<ResponseInfo> ResponseInfos = new List<ResponseInfo>();
        private bool isDispose;

        private TcpListener Listener { get; set; }
        public event EventHandler<DataReceivedEventArg> DataReceived;
        public event EventHandler<NewSessionAcceptedEventArgs> NewSessionAccepted;
        public event EventHandler<BeginDataReceiveEventArg> BeginDataReceive;

        /// <summary>
        /// 监听端口
        /// </summary>
        public int ListenPort { get; private set; }
        /// <summary>
        /// Without explicit responses, a single ResponseInfo of type UnKnown is used as the
        /// template.
        /// </summary>
        public TcpServer(int port) : this(port, new ResponseInfo(ResponseType.UnKnown)) { }
        public TcpServer(int port, ResponseInfo response) : this(port, new List<ResponseInfo> { response }) { }
        public TcpServer(int port, List<ResponseInfo> responses)
        {
            ListenPort = port;
            // If the port is taken, this logs and returns with Listener left null and no templates
            // stored, so nothing is ever accepted.
            if(SocketEx.PortIsUsed(ListenPort))
            {
                ScadaExtersion.PrintTraceError($"本地端口:{port} 已被占用,Tcp服务器无法启动");
                return;
            }
            Listener = new TcpListener(IPAddress.Any, ListenPort);
            // With a null list, ResponseInfos stays empty and OnDataReceived simply discards every
            // received byte.
            if (responses != null)
            {
                ResponseInfos.AddRange(responses);
            }
            // BeginListen runs on the constructor's thread, so the constructor does not return
            // until the listener has started or the server is disposed.
            BeginListen();
        }

        public override string ToString()
        {
            return $"{Listener.LocalEndpoint}";
        }

        /// <summary>
        /// Records the subscription. If a matching client is already connected (port 0 matches any
        /// port), the comm's connect starts immediately instead of waiting for the next accept.
        /// </summary>
        internal void Subscribe(SocketSessionInfo sessionInfo)
        {
            SessionInfos.Add(sessionInfo);
            if (Session.Any(t => t.Value.IpAddress == sessionInfo.IpAddress &&
                (sessionInfo.Port == 0 || sessionInfo.Port == t.Value.Port)))
            {
                sessionInfo.TcpServerComm.BeginConnect();
            }
        }

        internal void UnSubscribe(SocketSessionInfo sessionInfo)
        {
            SessionInfos.Remove(sessionInfo);
        }
        private void BeginListen()
        {
            //监听失败时每隔5秒重试,直至释放
            while (!isDispose)
            {
                try
                {
                    Listener.Start();
                    Listener.BeginAcceptSocket(
                    new AsyncCallback(ClientConnected),
                    Listener);
                    // One armed BeginAcceptSocket is enough; ClientConnected keeps the chain going
                    // afterwards.
                    break;
                }
                catch (Exception e)
                {
                    ScadaExtersion.Print(e);
                }
                for (int i = 0; i < 50; i++)
                {
                    Thread.Sleep(100);
                    if (isDispose)
                    {
                        return;
                    }
                }
            }
        }

        private void ClientConnected(IAsyncResult ar)
        {
            // Set once the next accept has been scheduled, so the catch block re-arms only if the
            // failure happened before that point; otherwise two accepts would be pending.
            bool nextAcceptStarted = false;
            try
            {
                if (isDispose) { return; }

                var listen = (TcpListener)ar.AsyncState;
                Socket client = listen.EndAcceptSocket(ar);
                client.KeepAlive(1, 30000, 10000);
                client.NoDelay = true;
                nextAcceptStarted = true;
                // Re-arming on a separate task lets the next client be accepted while this one is
                // still being set up.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        listen.BeginAcceptSocket(new AsyncCallback(ClientConnected), listen);
                    }
                    catch (Exception ex)
                    {
                        ex.Print();
                    }
                });//继续监听下一个连接

                var ipEndPoint = (IPEndPoint)client.RemoteEndPoint;
                string endPoint = client.RemoteEndPoint.ToString();
                string remoteIp = ipEndPoint.Address.ToString();
                int remotePort = ipEndPoint.Port;

                Session session = new Session()
                {
                    SessionID = endPoint,
                    Socket = client,
                    IpAddress = remoteIp,
                    Port = remotePort,
                    ResponseInfos = ResponseInfos.Select(t => t.Clone()).ToList()
                };
                // Any stale session under the same endpoint key is closed first, so the following
                // TryAdd normally succeeds.
                CloseSocket(endPoint);
                Session.TryAdd(endPoint, session);//重复的话,说明socket未正常维护
                // Takes the first subscription with the same IP whose port is 0 or equal to the
                // remote port.
                var info = SessionInfos.Where(t => t.IpAddress == remoteIp && (t.Port == 0 || t.Port == remotePort)).FirstOrDefault();
                if (info != null)//订阅列表中存在相关会话
                {
                    // The subscribed comm then connects; its GetNewSocket claims this socket and
                    // registers it, so the server does not start reading it.
                    info.TcpServerComm.BeginConnect();
                }
                else
                {
                    // A zero-length receive completes when data arrives or the peer closes,
                    // without consuming any bytes; SocketReceived then decides which case it is
                    // from Available.
                    client.BeginReceive(session.SocketBuff, 0, 0, SocketFlags.None, new AsyncCallback(SocketReceived), session);
                }

                NewSessionAccepted?.Invoke(this, new NewSessionAcceptedEventArgs { Session = session });
                ScadaExtersion.PrintDebugLine($"{endPoint} accepted on {ListenPort}");
            }
            catch (Exception ex)
            {
                ex.Print();
                if (!nextAcceptStarted && !isDispose)
                {
                    try
                    {
                        Listener.BeginAcceptSocket(new AsyncCallback(ClientConnected), Listener);
                    }
                    catch (Exception e)
                    {
                        e.Print();
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the zero-byte wake-up. Available &gt; 0 means data; Available == 0 on a
        /// connected socket is treated as the peer having closed.
        /// </summary>
        private void SocketReceived(IAsyncResult ar)
        {
            //接收Client端消息
            Session session = (Session)ar.AsyncState;
            try
            {
                if (session.Socket.Connected)
                {
                    int available = session.Socket.Available;
                    if (available > 0)
                    {
                        // For a claimed session nothing is read and no receive is re-armed, so the
                        // server stops watching that socket and the owning comm reads it instead.
                        if (!session.IsUsed)//如果连接处于使用中,则不再调用接收检测
                        {
                            while (available > 0)
                            {
                                // Each call reads at most one SocketBuff length. A zero-byte
                                // result stops the loop so it cannot spin forever.
                                int received = session.Socket.Receive(session.SocketBuff, Math.Min(available, session.SocketBuff.Length), SocketFlags.None);
                                session.ReceiveBuffer.AddRange(session.SocketBuff.Take(received));
                                available -= received;
                                if (received == 0) { break; }
                            }
                            OnDataReceived(session);
                            // Bytes of an incomplete frame stay in the buffer until more data arrives.
                            // Re-arms only after the buffer is parsed, so at most one
                            // read is pending per session.
                            session.Socket.BeginReceive(session.SocketBuff, 0, 0, SocketFlags.None, new AsyncCallback(SocketReceived), session);
                        }
                    }
                    else
                    {
                        // Only unclaimed sessions are closed here; a claimed session is left for
                        // its comm to handle.
                        if (!session.IsUsed)//掉线了
                        {
                            session.Socket.SafeClose();
                            this.Session.TryRemove(session.SessionID, out _);
                        }
                    }
                }
                else
                {
                    this.Session.TryRemove(session.SessionID, out _);
                }
            }
            catch (Exception ex)
            {
                // A connection reset is logged as a plain disconnect and any other error is
                // printed; in both cases the session leaves the pool.
                if (ex is SocketException socketException && socketException.ErrorCode == (int)SocketError.ConnectionReset)
                {
                    ScadaExtersion.PrintDebugLine(session.SessionID + " disconnected!");
                }
                else
                {
                    ex.Print();
                }
                this.Session.TryRemove(session.SessionID, out _);
            }
        }

        /// <summary>
        /// Removes the session and closes its socket; an unknown id does nothing.
        /// </summary>
        public void CloseSocket(string sessionId)
        {
            if (Session.TryRemove(sessionId, out Session session))
            {
                session.Socket.SafeClose();
            }
        }

        /// <summary>
        /// 从会话池中获取匹配对应IP及端口的通道
        /// 即使iPAddress 为 “0.0.0.0”，但是只要port指定，即可获取其他IP在该端口的通道
        /// </summary>
        /// <param name="iPaddress"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public Socket GetSocket(string iPaddress, int port)
        {
            // IPAddress.Parse throws FormatException for text that is not an IP address, before
            // any lookup happens.
            IPAddress ip = IPAddress.Parse(iPaddress);
            string filterString = "";
            // With port 0 the filter is the prefix "ip:", which matches that IP on any remote
            // port; otherwise it is the exact key "ip:port".
            if (port == 0)
                filterString = $"{ip}:";
            else
                filterString = $"{ip}:{port}";

            var engieList = iPaddress == "0.0.0.0" && port == 0 ? from t in Session
                                                                  orderby t.Value.CreateTime
                                                                  select t :
                            iPaddress == "0.0.0.0" ? from t in Session
                                                     where t.Value.Port == port
                                                     orderby t.Value.CreateTime
                                                     select t :
                                                     from t in Session
                                                     where port == 0 ? t.Key.StartsWith(filterString) : t.Key == filterString
                                                     orderby t.Value.CreateTime
                                                     select t;

            if (engieList == null)
            {
                return null;
            }
            else
            {
                // Returns the oldest still-connected socket. Dead entries met before it are
                // removed from the pool but not closed here.
                foreach(var e in engieList)
                {
                    var s = e.Value.Socket;
                    if(s.IsConnected())
                    {
                        return s;
                    }
                    Session session;
                    this.Session.TryRemove(e.Key, out session);
                }
                return null;
            }
        }

        /// <summary>
        /// For each response template, claims the session in ReceivingSessionResponseInfo and
        /// points the template at the session's shared ReceiveBuffer. While CheckResponseInfo
        /// reports a complete frame, it takes expectedLength bytes off the front and raises
        /// DataReceived with the session as sender. Bytes of an unfinished frame stay in the
        /// buffer.
        /// </summary>
        private void OnDataReceived(Session session)
        {
            if (session.ResponseInfos?.Count > 0)
            {
                foreach (var response in session.ResponseInfos)
                {
                    string sessionId = session.SessionID;
                    if (!string.IsNullOrEmpty(sessionId))
                    {
                        if (ReceivingSessionResponseInfo.TryAdd(sessionId, response))
                        {
                            try
                            {
                                response.ReceiveBuffer = session.ReceiveBuffer;
                                while (response.CheckResponseInfo(1, out int expectedLength))
                                {
                                    if (response.ReceiveBuffer.Count > 0)
                                    {
                                        var receivedData = response.ReceiveBuffer.GetAndRemoveRange(0, expectedLength).ToList();
                                        DataReceived?.Invoke(session, new DataReceivedEventArg
                                        {
                                            Comm = session,
                                            ReceivedData = receivedData,
                                            ResponseInfo = response
                                        });
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex);
                            }
                            finally
                            {
                                // Releasing the claim and detaching the buffer happen even after
                                // an exception, so the next read for this session can parse again.
                                ReceivingSessionResponseInfo.TryRemove(sessionId, out _);
                                response.ReceiveBuffer = null;
                            }
                        }
                        else
                        {
                            Console.WriteLine("Session add fail");
                        }
                    }
                    else
                    {
                        Console.WriteLine(sessionId);
                    }
                }
            }
            else
            {
                // With no templates there is no way to frame the data, so every buffered byte is
                // dropped.
                session.ReceiveBuffer.GetAndRemoveRange(0, session.ReceiveBuffer.Count);
            }
        }

        /// <summary>
        /// Setting isDispose first stops the retry loop and makes pending accept callbacks return
        /// early. Stopping the listener does not close accepted sockets, so they are closed one by
        /// one under the lock.
        /// </summary>
        public void Dispose()
        {
            isDispose = true;
            Listener?.Stop();//将会引发异常,听中的已经接受的套接字会继续处于活动状态,其连接应该显式关闭。
            lock (Session)
            {
                //所有活动连接Sokcet关闭
                foreach (var session in Session.Values.ToList())
                {
                    session.Socket.SafeClose();
                    session.SocketBuff = null;
                }
                foreach (var responseJob in ReceivingSessionResponseInfo)
                {
                    // Templates still in the middle of a parse are disposed as well.
                    responseJob.Value.Dispose();
                }

                Session.Clear();
                ReceivingSessionResponseInfo.Clear();
            }
            ScadaExtersion.PrintDebugLine($"{Listener?.LocalEndpoint} stop!");
        }

        /// <summary>
        /// 广播消息
        /// </summary>
        /// <param name="bytes"></param>
        public void Broadcast(byte[] bytes)
        {
            // Sends to every session, including ones claimed by a comm. A send failure removes
            // that session from the pool.
            lock (Session)
            {
                foreach (var entry in Session.ToList())
                {
                    try
                    {
                        entry.Value.Socket.Send(bytes);
                    }
                    catch (Exception)
                    {
                        Session session;
                        Session.TryRemove(entry.Key, out session);
                    }
                }
            }
        }

        /// <summary>
        /// 注册一个网络会话
        /// </summary>
        /// <param name="sessionId"></param>
        internal void Register(string sessionId)
        {
            // Marks the session as claimed so SocketReceived stops reading it; an unknown id is
            // ignored.
            if (Session.TryGetValue(sessionId, out Session session))
            {
                session.IsUsed = true;
            }
        }
        /// <summary>
        /// 注销一个网络会话
        /// </summary>
        /// <param name="sessionId"></param>
        internal void UnRegister(string sessionId)
        {
            // Only clears the flag; no receive is re-armed here, so the server does not start
            // reading this socket again by itself.
            if (Session.TryGetValue(sessionId, out Session session))
            {
                session.IsUsed = false;
            }
        }
    }

    /// <summary>
    /// Passed to NewSessionAccepted after the session has been added and either handed to a
    /// subscriber or armed for receive.
    /// </summary>
    public class NewSessionAcceptedEventArgs : EventArgs
    {
        public Session Session { get; set; }
    }
}
