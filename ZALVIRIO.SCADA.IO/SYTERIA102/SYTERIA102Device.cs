/*
 * Polls an IEC 60870-5-102 energy terminal as master in unbalanced mode. Connect opens TCP or a
 * serial port and resets the remote link. Each ReadTags sends one class 1 or class 2 request
 * through Request and folds any integrated totals in the answer into a table keyed by register
 * text. Tags read only from that table, so a tag keeps its last total across polls until a later
 * reply changes it or a reconnect clears it. FCB and ACD carry link state from one request to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.SYTERIA102
{
    /// <summary>
    /// IEC 60870-5-102 电能量终端（非平衡方式主站，FT1.2 帧，链路地址 1，两字节）：连接后复位远方链路，
    /// 每个周期请求一次2级数据（子站置 ACD 时请求1级数据），应答中的电能累计量（类型2~13）按信息体地址记下。
    /// 变量寄存器如 "遥脉1"（信息体地址 1~255）；SYTERIA102Config 填了 IP 地址时经 TCP 连它，否则走通道（网络透传或串口）。电能量只读
    /// </summary>
    public class SYTERIA102Device : BaseDevice
    {
        /// <summary>
        /// The key is "遥脉" plus the information object address in decimal; null means the total
        /// arrived with IV set.
        /// </summary>
        private readonly Dictionary<string, double?> _totals = new Dictionary<string, double?>();
        private IDisposable _link;
        private Stream _stream;
        /// <summary>
        /// Toggled before every data request and cleared by link reset.
        /// </summary>
        private bool _fcb;
        /// <summary>
        /// ACD from the last reply; when set, the next poll asks for class 1 data.
        /// </summary>
        private bool _acd;

        public SYTERIA102Device()
        {
            ProtocolConfig = new SYTERIA102Config();
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new SerialChannel
            {
                Name = "Channel1",
                LocalConfig = new SerialConfig { ComPort = "COM1", BaudRate = 9600, Parity = Parity.Even }
            };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            var config = ProtocolConfig as SYTERIA102Config ?? new SYTERIA102Config();
            var timeout = Timeout > 0 ? Timeout : 3000;
            var remote = channel?.RemoteConfig as NetConfig;
            // A configured IP takes precedence over the channel's remote address, and a positive
            // configured port over the channel's port.
            if (!string.IsNullOrEmpty(config.IpAddress) || remote != null)
            {
                var client = new TcpClient();
                // Set before connecting, so Disconnect also disposes a client whose connect timed
                // out.
                _link = client;
                if (!client.ConnectAsync(string.IsNullOrEmpty(config.IpAddress) ? remote.Ip : config.IpAddress, config.Port > 0 ? config.Port : remote?.Port ?? 0).Wait(timeout))
                {
                    return false;
                }
                _stream = client.GetStream();
            }
            else if (channel?.LocalConfig is SerialConfig serial)
            {
                var port = new SerialPort(serial.ComPort, serial.BaudRate, serial.Parity, serial.DataBits, serial.StopBits);
                _link = port;
                port.Open();
                _stream = port.BaseStream;
            }
            else
            {
                return false;
            }
            _stream.ReadTimeout = timeout;
            _stream.WriteTimeout = timeout;
            _totals.Clear();
            _fcb = false;
            _acd = false;
            // 复位远方链路（功能码0），子站以确认（功能码0）或单字符 E5 应答
            var ack = Request(0x40);
            return ack.Length == 1 || (ack[1] & 0x0F) == 0;
        }

        protected override void Disconnect()
        {
            _link?.Dispose();
            _link = null;
            _stream = null;
        }

        /// <summary>
        /// 一次1级或2级数据请求（FCB 每次翻转，复位后第一帧为1）；变量取记下的累计量，未收到或无效（IV）时为 Bad
        /// </summary>
        protected override bool ReadTags()
        {
            _fcb = !_fcb;
            // Control is 50 (PRM and FCV), plus 20 when FCB is set, plus function 10 (class 1) or
            // 11 (class 2). For example, the first poll after reset with ACD clear sends 7B, and
            // the next sends 5B.
            var reply = Request((byte)(0x50 | (_fcb ? 0x20 : 0) | (_acd ? 10 : 11)));
            // ACD is bit 20 of the reply's control byte, which sits at index 1 in a fixed frame
            // and index 4 in a variable frame. An E5 answer clears it.
            _acd = reply.Length > 1 && (reply[reply[0] == 0x10 ? 1 : 4] & 0x20) != 0;
            // 可变帧：68 L L 68 C A(2) 类型 可变结构限定词 传送原因 终端地址(2) 记录地址 信息体…；
            // 信息体为地址、累计量（4/3/2 字节，低字节在前）、IV/CA/CY/顺序号、校核各1字节
            if (reply[0] == 0x68 && reply[7] >= 2 && reply[7] <= 13)
            {
                // Types 2, 5, 8 and 11 carry 4 bytes; 3, 6, 9 and 12 carry 3; and 4, 7, 10 and 13
                // carry 2.
                var width = 4 - (reply[7] - 2) % 3;
                // The count is the low 7 bits of the variable structure qualifier. Objects start
                // at 13, each width + 3 bytes long.
                for (int i = 0, p = 13; i < (reply[8] & 0x7F); i++, p += width + 3)
                {
                    long value = 0;
                    for (var k = width; k > 0; k--)
                    {
                        // Builds the little-endian value from its top byte down. For example,
                        // address 5 with bytes 10 27 00 00 stores 10000 under "遥脉5".
                        value = value << 8 | reply[p + k];
                    }
                    _totals["遥脉" + reply[p]] = (reply[p + width + 1] & 0x80) == 0 ? value : null;
                }
            }
            foreach (var tag in IoTags)
            {
                // The register must equal the key exactly, with no trimming.
                if (tag.Address?.Register != null && _totals.TryGetValue(tag.Address.Register, out var total) && total != null)
                {
                    tag.UpdateValue(total.Value, (ushort)DataQuality.Good);
                }
                else
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                }
            }
            return true;
        }

        /// <summary>
        /// 发一个固定帧（10 C A A CS 16）并读回应答帧：E5、固定帧或可变帧；超时、帧尾或校验和错时抛出
        /// </summary>
        private byte[] Request(byte control)
        {
            // Fixed frame: start 10, control, link address 1 as low then high byte, a checksum of
            // control and address, and end 16.
            var frame = new List<byte> { 0x10, control, 1, 0 };
            frame.Add((byte)frame.Skip(1).Sum(b => b));
            frame.Add(0x16);
            _stream.Write(frame.ToArray());
            // 261 fits the largest variable frame: a length byte of 255 plus six bytes of framing.
            var reply = new byte[261];
            _stream.ReadExactly(reply, 0, 1);
            // The first byte decides the next read. E5 is complete, a fixed frame is 6 bytes, and
            // anything else is read as the 4-byte header 68 L L 68, after which L + 6 gives the
            // full size.
            var size = reply[0] == 0xE5 ? 1 : reply[0] == 0x10 ? 6 : 4;
            _stream.ReadExactly(reply, 1, size - 1);
            if (reply[0] == 0x68)
            {
                size = reply[1] + 6;
                _stream.ReadExactly(reply, 4, size - 4);
            }
            var body = reply[0] == 0x10 ? 1 : 4;
            // The checksum covers control through user data, starting after 10 or after the 4-byte
            // header, and is compared with the byte before the end byte. The single E5 has
            // neither.
            if (size > 1 && (reply[size - 1] != 0x16 || (byte)reply.Skip(body).Take(size - 2 - body).Sum(b => b) != reply[size - 2]))
            {
                throw new IOException("IEC 102 应答帧错");
            }
            return reply.Take(size).ToArray();
        }
    }
}
