/*
 * Rebroadcasts log byte arrays to every connected subscriber of a socket server listening on
 * LogClientPort. AddLog only enqueues. A background loop started by Start drains the queue every
 * 200 ms and sends each entry to all connected connections. The loop ends once Stop clears the
 * running flag and stops the server.
 */
using ZALVIRIO.SCADA.SuperSocket;
using ZALVIRIO.SCADA.SuperSocket.Message;
using ZALVIRIO.SCADA.SuperSocket.Server;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ZALVIRIO.SCADA.Log.Server
{
    public class LogRPCService
    {
        private readonly LogServerConfig _config;
        private SocketServer _sockectServer;
        private bool _running;
        public bool Running
        {
            get
            {
                return _running;
            }
        }
        private Thread _loopRunning;
        private ConcurrentQueue<byte[]> _logs = new ConcurrentQueue<byte[]>();
        public LogRPCService(LogServerConfig config)
        {
            _config = config;
        }

        public void Start()
        {
            _running = true;
            // Heartbeat is off and the server is limited to 100 connections.
            var cfg = new SocketServerConfig { ListenPort = _config.LogClientPort, IsEnableHeartBeat = false, MaxConnectionNumber = 100 };
            _sockectServer = new SocketServer(cfg);
            _sockectServer.Start();
            // A background thread, so it doesn't keep the process alive after the foreground
            // threads end.
            _loopRunning = new Thread(new ThreadStart(() => { Loop(); }))
            {
                IsBackground = true
            };
            _loopRunning.Start();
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
            _running = false;
            _sockectServer.Stop();
        }

        private void Loop()
        {
            while (_running)
            {
                try
                {
                    // Each pass drains everything queued. A log taken while nobody is connected is
                    // dropped, not kept. If a send throws, whatever is still queued waits for the
                    // next pass after the sleep.
                    while (_logs.TryDequeue(out byte[] log))
                    {
                        var onLineConnections = _sockectServer.OnLineConnections;
                        foreach (var connection in onLineConnections)
                        {
                            if (connection.Value.Connected)
                            {
                                connection.Value.SendMessage(new SocketMessage { Body = log });
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.ToString());
                }
                Thread.Sleep(200);
            }
        }

        public void AddLog(byte[] log)
        {
            _logs.Enqueue(log);
        }
    }

}
