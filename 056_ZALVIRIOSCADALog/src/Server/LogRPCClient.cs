/*
 * Keeps one outbound socket client per remote log source address and passes every message those
 * clients receive to LogServer.AddData. Start builds the address set from the configured
 * RemoteLogSources. Reset, Add and Remove later replace, extend or shrink that set. These methods,
 * plus Stop and GetAllDataSource, take the same lock around the shared address-to-client
 * dictionary, so one membership change finishes before the next begins. Every client connects to
 * the same LogClientPort and differs only by IP.
 */
using ZALVIRIO.SCADA.SuperSocket;
using ZALVIRIO.SCADA.SuperSocket.Message;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.Log.Server
{

    public class LogRPCClient
    {
        private readonly LogServerConfig _config;
        private bool _running;
        public bool Running
        {
            get
            {
                return _running;
            }
        }

        private LogServer _logServer;
        private readonly object _lockObj = new object();
        /// <summary>
        /// Keyed by source IP string. The key check is what stops a second client from being made
        /// for an address already listed.
        /// </summary>
        private Dictionary<string, SocketClient> _clientDic = new Dictionary<string, SocketClient>();
        public LogRPCClient(LogServerConfig config, LogServer logServer)
        {
            _config = config;
            _logServer = logServer;
        }

        public void Start()
        {
            lock (_lockObj)
            {
                // _running becomes true even when no sources are configured, so a later Restart
                // still calls Stop first.
                _running = true;
                _clientDic.Clear();
                if (_config.RemoteLogSources == null || _config.RemoteLogSources.Count <= 0) return;
                try
                {
                    // Repeated addresses in the config are skipped by the ContainsKey check. If an
                    // exception occurs partway, the clients created before it stay listed and the
                    // remaining addresses are skipped.
                    foreach (var sourceIp in _config.RemoteLogSources)
                    {
                        if (!_clientDic.ContainsKey(sourceIp))
                        {
                            SocketClient client = new SocketClient(new SocketClientConfig { Ip = sourceIp, Port = _config.LogClientPort });
                            client.MessageRecevied += Client_MessageRecevied;
                            _clientDic[sourceIp] = client;
                            client.ConnectAsync();
                        }
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.ToString());
                }
            }
        }

        /// <summary>
        /// Raised for each message from any listed client. The raw payload bytes go into the
        /// LogServer queue, which forwards them over UDP and the TCP broadcaster.
        /// </summary>
        private void Client_MessageRecevied(object sender, MessageArgs e)
        {
            byte[] log = e.AppMessage.Datas;
            _logServer.AddData(log);
        }

        public void Restart()
        {
            if (_running)
            {
                Stop();
            }
            Start();
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                _running = false;
                try
                {
                    foreach (var clt in _clientDic.Values)
                    {
                        // Unsubscribing before disconnecting stops late messages from this client
                        // reaching the LogServer.
                        clt.MessageRecevied -= Client_MessageRecevied;
                        clt.DisConnect();
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.ToString());
                }
                _clientDic.Clear();
            }
        }
        /// <summary>
        /// Returns a copy taken under the lock, so later Add or Remove calls don't change the list
        /// a caller holds.
        /// </summary>
        public List<string> GetAllDataSource()
        {
            lock (_lockObj)
            {
                return new List<string>(_clientDic.Keys.Select(k => k.ToString()));
            }
        }
        /// <summary>
        /// Returns false, changing nothing, when the address is already listed. Otherwise it
        /// subscribes, stores and starts connecting a new client, then returns true.
        /// </summary>
        public bool Add(string ipAddress)
        {
            lock (_lockObj)
            {
                if (_clientDic.ContainsKey(ipAddress))
                {
                    return false;
                }
                SocketClient client = new SocketClient(new SocketClientConfig { Ip = ipAddress, Port = _config.LogClientPort });
                client.MessageRecevied += Client_MessageRecevied;
                _clientDic[ipAddress] = client;
                client.ConnectAsync();
            }
            return true;
        }
        /// <summary>
        /// Replaces the whole source set. Every current client is unsubscribed and disconnected
        /// first, then one client is made per distinct address in the list. Example: current {A, B}
        /// and list [B, C, C] end as {B, C}, with B reconnected as a new client. A null list is
        /// printed as an exception and leaves no sources.
        /// </summary>
        public void Reset(List<string> ipAddresses)
        {
            lock (_lockObj)
            {
                try
                {
                    foreach (var clt in _clientDic.Values)
                    {
                        clt.MessageRecevied -= Client_MessageRecevied;
                        clt.DisConnect();
                    }
                    _clientDic.Clear();
                    foreach (var ip in ipAddresses)
                    {
                        if (!_clientDic.ContainsKey(ip))
                        {
                            SocketClient client = new SocketClient(new SocketClientConfig { Ip = ip, Port = _config.LogClientPort });
                            client.MessageRecevied += Client_MessageRecevied;
                            _clientDic[ip] = client;
                            client.ConnectAsync();
                        }
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.ToString());
                }
            }
        }

        public void Remove(string ipAddress)
        {
            // Returns before the lookup, because the dictionary rejects a null key.
            if (ipAddress == null) return;
            lock (_lockObj)
            {
                SocketClient client;
                if (_clientDic.TryGetValue(ipAddress, out client))
                {
                    client.MessageRecevied -= Client_MessageRecevied;
                    client.DisConnect();
                    _clientDic.Remove(ipAddress);
                }
            }
        }

        internal List<string> GetClientsIP()
        {
            if (_clientDic != null)
            {
                return new List<string>(_clientDic.Keys);
            }
            else
            {
                return new List<string>();
            }
        }
    }
}
