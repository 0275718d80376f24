/*
 * Keeps one service's connection to the remote node alive. Start creates a SocketApiClient from
 * the configured IP and port if none exists, resolves the optional BoolTag and launches a scan
 * thread. That thread polls the client, reconnects when the link is down, and mirrors the state
 * into the tag and into Connected/Disconnected events. Stop disposes the client and clears it, so
 * the next Start builds a fresh one.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.EventBus;
using ZALVIRIO.SCADA.NetService.Helper;
using ZALVIRIO.SCADA.Tag;
using System;
using System.Threading;

namespace ZALVIRIO.SCADA.NetService
{
    public class NetServiceChannel
    {

        IApiClient _client;
        NetServiceConfig _config;
        string _tagPath;
        BoolTag _tag;
        private readonly NetService _netService;
        private bool _isConnection;
        /// <summary>
        /// Only the thread stored here keeps scanning; a restart replaces it, and the previous
        /// thread then leaves its loop.
        /// </summary>
        private volatile Thread _scanThread;

        internal IApiClient Client => _client;

        internal bool IsStarted { get; private set; }

        internal bool IsConnection
        {
            get { return _isConnection; }
            private set
            {
                // Events fire only on a change: for example, going from true to false raises one
                // Disconnected event, not one per poll.
                if (_isConnection != value)
                {
                    _isConnection = value;
                    ServerHostManager.GetServerHost().Project.EventManager.EventServer.Trigger(
                        new EventInfo { ModuleName = "Net", EventName = _isConnection ? "Connected" : "Disconnected" },
                        new EventArg { FullName = _netService.FullName });
                }
            }
        }

        public NetServiceChannel(NetServiceConfig config, string tagPath, NetService netService)
        {
            this._netService = netService;
            _config = config;
            _tagPath = tagPath;
        }

        public void Start()
        {
            this.IsStarted = true;
            if (this._client == null)
            {
                this._client = new SocketApiClient(this._config.IP, this._config.Port); 
            }
            if (!string.IsNullOrEmpty(_tagPath))
            {
                // A path that does not name a BoolTag leaves _tag unchanged.
                if(ServerHostManager.GetServerHost().Project.Objects.TryGetValue(_tagPath, out var obj) && obj is BoolTag tag)
                    _tag = tag;
            }
            Thread cTread = new Thread(Scan);
            _scanThread = cTread;
            cTread.Start();
        }

        void Scan()
        {
            while (this.IsStarted && _scanThread == Thread.CurrentThread)
            {
                try
                {
                    this.IsConnection = _client.IsConnection();
                    // The tag is written only when it disagrees with the state: with the
                    // connection true and the tag false, false equals !true, so the tag becomes
                    // true.
                    if (_tag != null&&Equals(_tag.Value,!this.IsConnection))
                    {
                        _tag.Value = this.IsConnection;
                    }

                    if (!this.IsConnection)
                    {
                        // A failed reconnect waits 10 s plus the 1 s below, so attempts come about
                        // every 11 s; while connected, the state is polled each second.
                        if(!_client.Connect())
                            Thread.Sleep(10000);
                    }

                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    Logger.WarnException(ex);
                    IsConnection = false;
                    Thread.Sleep(3000);
                }

            }
        }

        public void Stop()
        {
            IsStarted = false;
            _client?.Dispose();
            _client = null;
        }

    }

    
}
