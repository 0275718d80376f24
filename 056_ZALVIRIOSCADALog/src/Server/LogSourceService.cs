/*
 * Runs a loopback TCP listener through which the local development tool reads and changes the
 * sources the shared LogServer pulls from. Start binds the port and launches the accept loop, and
 * each accepted connection is served on its own task. Stop closes the listener, which ends the
 * loop, while connections already accepted go on until their client closes them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZALVIRIO.SCADA.Log.Server
{
    /// <summary>
    /// Log source management for the development tool on this machine (LogSocketClient): on
    /// 127.0.0.1:LogSourcePort (TCP) each connection first gets the pulled sources as one JSON line
    /// ({ip: ip}), then each line it sends, {"AddSource"/"RemoveSource": [ip...]}, is applied.
    /// </summary>
    public class LogSourceService
    {
        private readonly LogServerConfig _config;
        private readonly LogServer _logServer;
        private TcpListener _listener;

        public LogSourceService(LogServerConfig config, LogServer logServer)
        {
            _config = config;
            _logServer = logServer;
        }

        public void Start()
        {
            try
            {
                _listener = new TcpListener(IPAddress.Loopback, _config.LogSourcePort);
                _listener.Start();
                Task.Run(() => Accept(_listener));
            }
            catch (Exception exc)
            {
                // If the port cannot be bound, the error is only written to the console and the
                // log server runs on without this service.
                Console.WriteLine(exc.ToString());
            }
        }

        public void Stop()
        {
            _listener?.Stop();
        }

        private async Task Accept(TcpListener listener)
        {
            try
            {
                // The loop ends when Stop closes the listener and AcceptTcpClientAsync throws, and
                // that exception is ignored.
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            }
            catch (Exception)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    // The encoding writes no BOM, so the first line is plain JSON, and AutoFlush
                    // sends that line at once.
                    var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    // A single source A is sent as {"A":"A"}.
                    writer.WriteLine(JsonConvert.SerializeObject(_logServer.GetClientsIP().ToDictionary(ip => ip)));
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var command = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(line);
                        // One line may carry both keys, and additions are applied before removals.
                        // A line that does not parse to such an object throws and closes the
                        // connection.
                        if (command.TryGetValue("AddSource", out var add)) _logServer.AddSource(add);
                        if (command.TryGetValue("RemoveSource", out var remove)) _logServer.RemoveSource(remove);
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.ToString());
            }
        }
    }
}
