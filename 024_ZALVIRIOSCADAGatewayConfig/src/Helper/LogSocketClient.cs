/*
 * Keeps one process-wide TCP connection to the log service's source-management port. Connect drops
 * any earlier socket, opens a new one and reads the single JSON line the service sends on connect
 * into IpList. Send then writes each command dictionary as one JSON line, using the writer that
 * Connect creates, so Connect must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

namespace ZALVIRIO.SCADA.Common.Log
{
    /// <summary>
    /// 本机日志服务的日志源管理连接（LogServerConfig.LogSourcePort）：Send 发出 {"AddSource"/"RemoveSource": [ip...]}，
    /// IpList 是日志服务在连接时回送的已订阅日志源（每行一个 JSON 对象）
    /// </summary>
    public class LogSocketClient
    {
        /// <summary>
        /// Created eagerly and reached only through GetInstance, so every caller shares the same
        /// Ip, Port and connection.
        /// </summary>
        private static readonly LogSocketClient Instance = new LogSocketClient();
        private TcpClient _client;
        private StreamWriter _writer;

        public static LogSocketClient GetInstance()
        {
            return Instance;
        }

        public string Ip { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 7681;

        public bool Connected => _client?.Connected == true;

        public Dictionary<string, string> IpList { get; private set; } = new Dictionary<string, string>();

        public void Connect()
        {
            // Closing first means a repeated Connect never leaves the previous socket open.
            DisConnect();
            _client = new TcpClient();
            _client.Connect(Ip, Port);
            var stream = _client.GetStream();
            // No BOM, so the first bytes sent are the JSON itself; AutoFlush pushes each line out
            // on WriteLine.
            _writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            // Limits the wait for the connect-time line to one second; a read timeout surfaces as
            // the IOException below and leaves IpList empty.
            stream.ReadTimeout = 1000;
            try
            {
                var line = new StreamReader(stream, Encoding.UTF8).ReadLine();
                // A null line, from a stream closed before any data, becomes "{}", and a JSON null
                // becomes an empty dictionary.
                IpList = JsonConvert.DeserializeObject<Dictionary<string, string>>(line ?? "{}") ?? new Dictionary<string, string>();
            }
            catch (IOException)
            {
                IpList = new Dictionary<string, string>();
            }
        }

        public void Send(Dictionary<string, List<string>> command)
        {
            _writer.WriteLine(JsonConvert.SerializeObject(command));
        }

        public void DisConnect()
        {
            _client?.Close();
            _client = null;
        }
    }
}
