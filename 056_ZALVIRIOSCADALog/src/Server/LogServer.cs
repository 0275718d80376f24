/*
 * Receives log datagrams over UDP, queues them, and sends each queued entry both to a UDP client
 * endpoint and to the LogRPCService TCP broadcaster. Received datagrams also go to
 * RecordLogService. Entries relayed from remote sources by LogRPCClient enter through AddData and
 * are only forwarded, not recorded here. Two AdvancedThread loops, Receive and Send, share
 * SendLogQueue and run while IsStarted is true. Start also starts the RPC service, RPC client,
 * LogSourceService and record service. Stop shuts them down, and the source-management methods
 * delegate to LogRPCClient.
 */
using ZALVIRIO.SCADA.Helper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.Log.Server
{
    public class LogServer
    {
        protected AdvancedThread ThreadReceive { get; set; }
        protected AdvancedThread ThreadSend { get; set; }
        private readonly LogServerHost _host;
        protected ConcurrentQueue<byte[]> SendLogQueue = new ConcurrentQueue<byte[]>();
        public bool IsStarted { get; private set; }

        private RecordLogService _recordLogService;
        private IPEndPoint _clientPoint;
        private LogRPCService _logRPCService;
        private LogRPCClient _logRPCClient;
        private LogSourceService _logSourceService;
        public LogRPCClient LogRPCClient
        {
            get
            {
                return _logRPCClient;
            }
        }
        public LogRPCService LogRPCService
        {
            get
            {
                return _logRPCService;
            }
        }
        private UdpClient _server;
        public LogServer(LogServerHost host)
        {
            _host = host;
            _recordLogService = new RecordLogService(_host);
        }

        public void Start()
        {
            try
            {

                if (IsStarted) return;
                try
                {
                    IPAddress ip = IPAddress.Parse(_host.Config.IP);
                    IPEndPoint point = new IPEndPoint(ip, _host.Config.LogServerPort);
                    _server = new UdpClient(point);
                    // Forwarded entries go to the listener's own IP but on LogClientPort, the same
                    // port number the TCP broadcaster listens on.
                    _clientPoint = new IPEndPoint(ip, _host.Config.LogClientPort);
                    // IsStarted must be true before the threads start, since both loops exit as
                    // soon as they see it false.
                    IsStarted = true;
                    ThreadReceive = new AdvancedThread(Receive, point, 0, 10);
                    ThreadReceive.Start();
                    ThreadSend = new AdvancedThread(Send, point, 0, 10);
                    ThreadSend.Start();
                }
                catch (Exception)
                {
                }
                // If the UDP setup above throws, the error is swallowed and IsStarted stays false.
                // The RPC, source and record services below are still created and started.
                _logRPCService = new LogRPCService(_host.Config);
                _logRPCClient = new LogRPCClient(_host.Config, this);
                _logRPCService.Start();
                _logRPCClient.Start();
                _logSourceService = new LogSourceService(_host.Config, this);
                _logSourceService.Start();
                _recordLogService.Start();
            }
            catch (Exception)
            {
                IsStarted = false;
            }
        }

        public void Restart()
        {
            if (IsStarted)
            {
                Stop();
            }
            Start();
        }

        private void Send(object obj)
        {
            while (IsStarted)
            {
                try
                {
                    // When the queue is empty the thread sleeps 100 ms. Otherwise it sends queued
                    // entries back to back without sleeping.
                    if (!SendLogQueue.IsEmpty && SendLogQueue.TryDequeue(out byte[] buffer))
                    {
                        _server?.Send(buffer, buffer.Length, _clientPoint);
                        _logRPCService?.AddLog(buffer);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        internal void AddData(byte[] data)
        {
            SendLogQueue.Enqueue(data);
        }

        private void Receive(object obj)
        {
            IPEndPoint ep = obj as IPEndPoint;
            while (IsStarted)
            {
                try
                {
                    // UdpClient.Receive blocks until a datagram arrives and overwrites ep with the
                    // sender's address.
                    byte[] buffer = _server.Receive(ref ep);
                    // Queuing runs on a task so the loop can go straight back to Receive.
                    Task.Factory.StartNew(() =>
                    {
                        SendLogQueue.Enqueue(buffer);
                        _recordLogService.AddLog(buffer);
                    });
                }
                catch (Exception)
                {
                }
            }
        }



        public void Stop()
        {
            try
            {
                // Closing the socket first makes a blocked Receive call return with an exception
                // before the thread is aborted.
                _server?.Close();
                _server = null;
                ThreadReceive?.Abort();
                ThreadReceive = null;
                ThreadSend?.Abort();
                ThreadSend = null;
                _recordLogService?.Stop();
                IsStarted = false;
                _logRPCService?.Stop();
                _logRPCClient?.Stop();
                _logSourceService?.Stop();
            }
            catch
            {

            }
        }
        public void ResetSource(List<string> ipAddresses)
        {
            _logRPCClient.Reset(ipAddresses);
        }
        public void AddSource(List<string> ipAddresses)
        {
            // An empty list returns early. Each address then goes through LogRPCClient.Add, which
            // skips ones already listed.
            if (ipAddresses.Count == 0) return;
            foreach (var item in ipAddresses)
            {
                _logRPCClient.Add(item);
            }
        }
        public void RemoveSource(List<string> ipAddresses)
        {
            if (ipAddresses.Count == 0) return;
            foreach (var item in ipAddresses)
            {
                _logRPCClient.Remove(item);
            }
        }
        public List<string> GetClientsIP()
        {
            return _logRPCClient.GetClientsIP();
        }
    }
}
