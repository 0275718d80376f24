/*
 * Polls and writes Modbus tags over the device's stream. Each tag's Modicon register is parsed
 * into an area and a zero-based offset, and the area picks the function code. Transact builds the
 * unit ID plus PDU, hands it to the TCP, RTU or ASCII framer that ProtocolFormat selects, and
 * checks that the reply belongs to the request. Register payloads pass through Order, which
 * permutes bytes between wire order and big-endian value order by the configured swap name, before
 * WordCodec turns them into typed values or back. A device exception reply becomes null and Bad
 * quality, while framing, checksum and stream errors are thrown out of ReadTags and WriteTag.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.Modbus
{
    /// <summary>
    /// Modbus 设备。变量寄存器为 Modicon 地址：首位为区（0 线圈、1 离散输入、3 输入寄存器、4 保持寄存器），
    /// 其后为从1起的序号，如 "40001"；字数由数据类型定（字符串为 Length 字节），字节序按 ModbusConfig。
    /// 保持寄存器中的布尔变量取 Address.BitNo 位。通道为网络（RemoteConfig）或串口（LocalConfig），
    /// 帧格式按 ProtocolFormat：TCP 为 MBAP 头，RTU 与 RTUOverTCP 为地址加 CRC（字节序按 CRCFormat），ASCII 为 ':'、十六进制、LRC 与回车换行
    /// </summary>
    public class ModbusDevice : StreamDevice
    {
        /// <summary>
        /// Only the low 16 bits go on the wire as the MBAP transaction ID, so after 65535 the next
        /// ID is 0.
        /// </summary>
        private int _transactionId;

        public ModbusDevice()
        {
            ProtocolConfig = new ModbusConfig();
        }

        private ModbusConfig Config
        {
            // When ProtocolConfig is not a ModbusConfig, every access builds a fresh default, so
            // no changed setting survives in that case.
            get { return ProtocolConfig as ModbusConfig ?? new ModbusConfig(); }
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new NetChannel
            {
                Name = "Channel1",
                LocalConfig = new NetConfig { Role = NetRole.Server },
                RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = 502, Role = NetRole.Client }
            };
        }

        /// <summary>
        /// Sends one request per tag in IoTags order. A tag with an unparsable address goes Bad
        /// without touching the link, and a thrown link or framing error ends the pass for every
        /// later tag.
        /// </summary>
        protected override bool ReadTags()
        {
            foreach (var tag in IoTags)
            {
                if (!TryParse(tag.Address, out int area, out int offset))
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                    continue;
                }
                if (area == 0 || area == 1)
                {
                    // Coils use function 1 and discrete inputs use function 2, one bit each. The
                    // reply is a byte count followed by packed bits, so bit 0 of bits[1] is the
                    // addressed point.
                    var bits = Transact(area == 0 ? 1 : 2, offset, 1, null);
                    Update(tag, bits == null ? null : ((bits[1] & 1) == 1));
                    continue;
                }
                // Area 3 reads input registers with function 4, and area 4 reads holding registers
                // with function 3. The word count comes from the data type, and the leading byte
                // count is skipped before decoding.
                var words = Transact(area == 3 ? 4 : 3, offset, WordCodec.WordCount(tag), null);
                Update(tag, words == null ? null : Decode(tag, words.Skip(1).ToArray()));
            }
            return true;
        }

        protected override bool WriteTag(IIOTag tag, object value)
        {
            // Discrete inputs and input registers are read-only. Like an unparsable address, they
            // return false before anything is sent.
            if (!TryParse(tag.Address, out int area, out int offset) || area == 1 || area == 3)
            {
                return false;
            }
            if (area == 0)
            {
                // Function 5 writes a single coil, with FF 00 for on and 00 00 for off.
                return Transact(5, offset, 1, Convert.ToBoolean(value) ? new byte[] { 0xFF, 0 } : new byte[] { 0, 0 }) != null;
            }
            byte[] data;
            // A bool in a holding register is written read-modify-write. The word is read with
            // function 3, only BitNo is changed, and the whole word goes back with function 6, so
            // the other 15 bits keep the values just read.
            if (tag.ValueType == typeof(bool))
            {
                var old = Transact(3, offset, 1, null);
                if (old == null)
                {
                    return false;
                }
                var word = old[1] << 8 | old[2];
                // With Int16Swap BA the two register bytes are swapped relative to the value, so
                // value bit n sits at wire bit (n + 8) % 16. For example, BitNo 3 becomes bit 11.
                var bit = Config.Int16Swap == WordSwap.BA ? (tag.Address.BitNo + 8) % 16 : tag.Address.BitNo;
                word = Convert.ToBoolean(value) ? word | 1 << bit : word & ~(1 << bit);
                data = new[] { (byte)(word >> 8), (byte)word };
            }
            else
            {
                data = Encode(tag, value);
            }
            // A one-register payload uses function 6. Anything longer uses function 16 with a
            // count of half the byte length, so 4 bytes give count 2.
            return data.Length == 2 ? Transact(6, offset, 1, data) != null : Transact(16, offset, data.Length / 2, data) != null;
        }

        private void Update(IIOTag tag, object value)
        {
            if (value == null)
            {
                tag.UpdateQuality((ushort)DataQuality.Bad);
                return;
            }
            tag.UpdateValue(value, (ushort)DataQuality.Good);
        }

        /// <summary>
        /// The first digit is the area, and the rest is a 1-based number that the post-decrement
        /// turns into a 0-based offset. For example, "40001" gives area 4, offset 0, and "465536"
        /// gives offset 65535. "40000" fails, and so does a null address or a one-character
        /// register, because the area becomes -1.
        /// </summary>
        private static bool TryParse(IOAddress address, out int area, out int offset)
        {
            var register = address?.Register?.Trim() ?? string.Empty;
            area = register.Length > 1 ? register[0] - '0' : -1;
            offset = 0;
            return (area == 0 || area == 1 || area == 3 || area == 4)
                && int.TryParse(register.Substring(1), out offset) && offset-- > 0 && offset <= 0xFFFF;
        }

        /// <summary>
        /// 字节序名：线上第 i 个字节是值（大端）的第 (名[i]-'A') 个字节
        /// </summary>
        private string Order(IIOTag tag)
        {
            var config = Config;
            // Each 32-bit and 64-bit type and String has its own swap setting, and every other
            // type, Bool included, uses Int16Swap. The name's length is the group size the
            // permutation repeats over.
            switch (tag.Address.DataType)
            {
                case DataType.Int32:
                case DataType.UInt32:
                    return config.Int32Swap.ToString();
                case DataType.Float:
                    return config.Real32Swap.ToString();
                case DataType.Int64:
                case DataType.ULong:
                    return config.Int64Swap.ToString();
                case DataType.Double:
                    return config.Real64Swap.ToString();
                case DataType.String:
                    return config.StringSwap.ToString();
                default:
                    return config.Int16Swap.ToString();
            }
        }

        private object Decode(IIOTag tag, byte[] wire)
        {
            var order = Order(tag);
            var value = new byte[wire.Length];
            for (int i = 0; i < wire.Length; i++)
            {
                // Wire byte i lands at value index (i / n) * n + (letter - 'A'), where n is the
                // name length. With a name such as "CDAB", wire w0 w1 w2 w3 becomes value w2 w3 w0
                // w1.
                value[i / order.Length * order.Length + order[i % order.Length] - 'A'] = wire[i];
            }
            // A Bool takes BitNo of the first reordered word read big-endian. Every other type
            // goes to WordCodec with ASCII for strings.
            return tag.Address.DataType == DataType.Bool ? (BinaryPrimitives.ReadUInt16BigEndian(value) >> tag.Address.BitNo & 1) == 1 : WordCodec.Decode(tag, value, true, StringFormat.ASCII);
        }

        private byte[] Encode(IIOTag tag, object value)
        {
            var data = WordCodec.Encode(tag, value, true, StringFormat.ASCII);
            var order = Order(tag);
            var wire = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // This is the inverse of the mapping in Decode, so a value encoded and then
                // decoded with the same name comes back unchanged.
                wire[i] = data[i / order.Length * order.Length + order[i % order.Length] - 'A'];
            }
            return wire;
        }

        /// <summary>
        /// 一次请求应答：读时返回字节数加数据，写时返回应答的地址与数量；设备返回异常码时为 null，链路错误抛出
        /// </summary>
        private byte[] Transact(int function, int address, int count, byte[] data)
        {
            // Reads carry address and count. Functions 5 and 6 carry address and data instead of a
            // count. Function 16 carries address, count, byte count and data. For example, reading
            // two holding registers at offset 0 gives 03 00 00 00 02.
            var pdu = new List<byte> { (byte)function, (byte)(address >> 8), (byte)address };
            if (data == null || function == 16)
            {
                pdu.AddRange(new[] { (byte)(count >> 8), (byte)count });
            }
            if (function == 16)
            {
                pdu.Add((byte)data.Length);
            }
            if (data != null)
            {
                pdu.AddRange(data);
            }
            // Every framer takes unit ID plus PDU and adds only its own header or checksum.
            pdu.Insert(0, Config.DeviceNo);
            // Every format other than TCP and ASCII, RTUOverTCP included, uses the RTU CRC
            // framing.
            var body = Config.ProtocolFormat == ProtocolFormat.TCP ? ExchangeTcp(pdu) : Config.ProtocolFormat == ProtocolFormat.ASCII ? ExchangeAscii(pdu) : ExchangeRtu(pdu);
            // The exception bit is masked off so that an exception reply to this same function
            // passes the check.
            if (body[0] != Config.DeviceNo || (body[1] & 0x7F) != function)
            {
                throw new InvalidDataException("Modbus 应答与请求不对应");
            }
            // On success the unit ID and function are stripped. Reads are left with byte count
            // plus data, and writes with the echoed address and value or quantity.
            return (body[1] & 0x80) != 0 ? null : body.Skip(2).ToArray();
        }

        /// <summary>
        /// 以下三种成帧：发出地址加 PDU，返回应答的地址加 PDU；帧头或校验不对时抛出
        /// </summary>
        private byte[] ExchangeTcp(List<byte> frame)
        {
            // The length is computed before the header is inserted, so it counts only unit ID plus
            // PDU.
            var tid = ++_transactionId & 0xFFFF;
            frame.InsertRange(0, new[] { (byte)(tid >> 8), (byte)tid, (byte)0, (byte)0, (byte)(frame.Count >> 8), (byte)frame.Count });
            Stream.Write(frame.ToArray());
            var head = new byte[6];
            Stream.ReadExactly(head);
            var body = new byte[head[4] << 8 | head[5]];
            Stream.ReadExactly(body);
            // The ID is checked only after the full reply has been consumed, so a mismatch throws
            // without leaving unread bytes on the stream.
            if ((head[0] << 8 | head[1]) != tid)
            {
                throw new InvalidDataException("Modbus 应答与请求不对应");
            }
            return body;
        }

        /// <summary>
        /// For example, a two-register read answered as unit, 03, 04 leaves 4 data bytes plus 2 CRC
        /// bytes to read.
        /// </summary>
        private byte[] ExchangeRtu(List<byte> frame)
        {
            frame.AddRange(Crc(frame));
            Stream.Write(frame.ToArray());
            var reply = new byte[3];
            Stream.ReadExactly(reply);
            // 已读地址、功能码与一字节：异常码之后只余 CRC，读应答余字节数加 CRC，写应答余地址与数量的三字节加 CRC
            var rest = new byte[(reply[1] & 0x80) != 0 ? 2 : reply[1] <= 4 ? reply[2] + 2 : 5];
            Stream.ReadExactly(rest);
            var body = reply.Concat(rest.SkipLast(2)).ToList();
            // The CRC is recomputed over address plus PDU and compared in the byte order that
            // CRCFormat gives.
            if (!rest.TakeLast(2).SequenceEqual(Crc(body)))
            {
                throw new InvalidDataException("Modbus CRC 错");
            }
            return body.ToArray();
        }

        private byte[] ExchangeAscii(List<byte> frame)
        {
            // The cast keeps the low 8 bits of the negated sum. For example, 01 03 00 00 00 02
            // sums to 6, so the LRC is FA and the whole frame sums to 0 mod 256.
            frame.Add((byte)-frame.Sum(b => b));
            Stream.Write(Encoding.ASCII.GetBytes(":" + Convert.ToHexString(frame.ToArray()) + "\r\n"));
            var line = new StringBuilder();
            // Reads byte by byte up to the line feed. End of stream throws instead of looping on
            // -1.
            for (int c = Stream.ReadByte(); c != '\n'; c = Stream.ReadByte())
            {
                line.Append(c < 0 ? throw new EndOfStreamException() : (char)c);
            }
            // The colon and carriage return are trimmed before hex decoding. The check then needs
            // every byte, the LRC included, to sum to 0 mod 256.
            var body = Convert.FromHexString(line.ToString().Trim(':', '\r'));
            if ((body.Sum(b => b) & 0xFF) != 0)
            {
                throw new InvalidDataException("Modbus LRC 错");
            }
            return body.SkipLast(1).ToArray();
        }

        /// <summary>
        /// CRC-16/Modbus 的两字节，先低字节或先高字节按 CRCFormat
        /// </summary>
        private byte[] Crc(IEnumerable<byte> bytes)
        {
            // Bitwise CRC-16 with initial value FFFF and reflected polynomial A001, shifting out
            // the low bit first.
            int crc = 0xFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
                }
            }
            return Config.CRCFormat == CRCFormat.HighFirst ? new[] { (byte)(crc >> 8), (byte)crc } : new[] { (byte)crc, (byte)(crc >> 8) };
        }
    }
}
