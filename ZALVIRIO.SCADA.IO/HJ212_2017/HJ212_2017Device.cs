/*
 * Acts as a TCP server for HJ 212-2017 data loggers: Connect starts a listener whose background
 * loop accepts each connection, records it in _clients and runs Receive for it on its own task.
 * Receive checks each line's frame, length and CRC, filters by MN, copies data-area fields into
 * tags whose register names the field, and answers when the packet's Flag asks. _clients is shared
 * by the accept loop, the Receive tasks and Disconnect, so every access is locked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.HJ212_2017
{
    /// <summary>
    /// HJ 212-2017 通讯服务器：在 HJ212_2017Config 的 IP（空为全部地址）与端口上监听数采仪的连接，
    /// 收 "##"+长度+数据段+CRC16+回车换行 的数据包。CRC 不对或 MN 不是本设备（配置了 MN 时）的包丢弃；
    /// 变量寄存器为数据区的字段名（如 "w01018-Rtd"、"DataTime"），收到含该字段的包即取其值。
    /// 包的 Flag 要求应答时回 CN=9014 数据应答。变量只读
    /// </summary>
    public class HJ212_2017Device : BaseDevice
    {
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;

        public HJ212_2017Device()
        {
            ProtocolConfig = new HJ212_2017Config();
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            var config = ProtocolConfig as HJ212_2017Config ?? new HJ212_2017Config();
            var listener = new TcpListener(string.IsNullOrEmpty(config.IP) ? IPAddress.Any : IPAddress.Parse(config.IP), config.Port);
            listener.Start();
            _listener = listener;
            Task.Run(async () =>
            {
                while (true)
                {
                    // Once Disconnect stops the listener, this accept throws and the loop ends.
                    var client = await listener.AcceptTcpClientAsync();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    // MN is captured from the config read at Connect time.
                    _ = Task.Run(() => Receive(client, config.MN));
                }
            });
            return true;
        }

        protected override void Disconnect()
        {
            _listener?.Stop();
            _listener = null;
            lock (_clients)
            {
                // Disposing a client makes its pending read fail, so its Receive also ends and
                // reaches its finally block.
                _clients.ForEach(c => c.Dispose());
                _clients.Clear();
            }
        }

        /// <summary>
        /// 逐包读一个数采仪的连接，直到断开
        /// </summary>
        private void Receive(TcpClient client, string mn)
        {
            try
            {
                var stream = client.GetStream();
                // Latin1 maps each byte to exactly one character, so string positions equal byte
                // positions and the (byte) cast in Crc loses nothing.
                var reader = new StreamReader(stream, Encoding.Latin1);
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // ReadLine strips the CR LF; a packet is ## plus a 4-digit length, the data
                    // and 4 CRC hex digits, so the line is length + 10 characters: data of 80
                    // characters make a 90-character line.
                    if (line.Length < 10 || !line.StartsWith("##") || !int.TryParse(line.Substring(2, 4), out int length)
                        || line.Length != length + 10 || !string.Equals(Crc(line.Substring(6, length)), line.Substring(6 + length), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    var data = line.Substring(6, length);
                    var cp = data.IndexOf("CP=&&", StringComparison.Ordinal);
                    if (cp < 0)
                    {
                        continue;
                    }
                    var head = Fields(data.Substring(0, cp), ';');
                    // With MN configured, a packet without MN or with another MN is skipped; with
                    // none configured every packet is taken.
                    if (!string.IsNullOrEmpty(mn) && (!head.TryGetValue("MN", out var packetMn) || packetMn != mn))
                    {
                        continue;
                    }
                    var body = data.Substring(cp + 5);
                    // The trailing && is dropped and fields split on both ';' and ','; for example
                    // w01018-Rtd=1.2,w01018-Flag=N yields two fields.
                    foreach (var field in Fields(body.EndsWith("&&") ? body.Substring(0, body.Length - 2) : body, ';', ','))
                    {
                        foreach (var tag in IoTags.Where(t => t.Address?.Register == field.Key))
                        {
                            try
                            {
                                tag.UpdateValue(field.Value, (ushort)DataQuality.Good);
                            }
                            catch (FormatException)
                            {
                                tag.UpdateQuality((ushort)DataQuality.Bad);
                            }
                        }
                    }
                    // Flag 的 A 位（第0位）为1时要求应答
                    if (head.TryGetValue("Flag", out var flag) && int.TryParse(flag, out int f) && (f & 1) == 1)
                    {
                        // The reply echoes QN, PW and MN with ST=91, CN=9014, Flag=4 and an empty
                        // CP=&&&&, framed like a received packet with a 4-digit length and CRC.
                        var reply = "QN=" + head.GetValueOrDefault("QN") + ";ST=91;CN=9014;PW=" + head.GetValueOrDefault("PW") + ";MN=" + head.GetValueOrDefault("MN") + ";Flag=4;CP=&&&&";
                        var bytes = Encoding.Latin1.GetBytes("##" + reply.Length.ToString("D4") + reply + Crc(reply) + "\r\n");
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception)
            {
                // 连接断开或设备停止时结束
            }
            finally
            {
                lock (_clients)
                {
                    _clients.Remove(client);
                }
                client.Dispose();
            }
        }

        private static Dictionary<string, string> Fields(string text, params char[] separators)
        {
            var fields = new Dictionary<string, string>();
            foreach (var item in text.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                var eq = item.IndexOf('=');
                if (eq > 0)
                {
                    // The key ends at the first '='; items with no key are dropped and a repeated
                    // key keeps its last value.
                    fields[item.Substring(0, eq)] = item.Substring(eq + 1);
                }
            }
            return fields;
        }

        /// <summary>
        /// 标准附录的 CRC16 校验（逐字节：高字节与数据异或，再按多项式 0xA001 右移8次），四位十六进制
        /// </summary>
        private static string Crc(string data)
        {
            int crc = 0xFFFF;
            foreach (var c in data)
            {
                crc = (crc >> 8) ^ (byte)c;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) == 1 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            return crc.ToString("X4");
        }
    }
}
