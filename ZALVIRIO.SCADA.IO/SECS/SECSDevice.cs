/*
 * Acts as the HSMS active side of a SECS/GEM link over one TCP connection. Connect selects the
 * session, establishes communication with S1F13 and builds the status-variable table from S1F12.
 * ReadTags then asks for every addressed variable in a single S1F3 per cycle. Transact is the only
 * send-and-wait path: it stamps each message with new system bytes, answers link tests, stops on
 * separate while waiting, and returns only the reply with matching system bytes. Length and Decode
 * walk SECS-II items by advancing a shared offset through the reply. The client and stream are set
 * by Connect and dropped by Disconnect, while the name table lasts until the next successful
 * connect.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using ZALVIRIO.SCADA.IO.SECSHelper;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.SECS
{
    /// <summary>
    /// SECS/GEM 设备，HSMS（SEMI E37）主动连接方：连上设备通道后 select.req，S1F13 建立通讯，S1F11 取状态变量名表；
    /// 每周期以 S1F3 询问变量的状态变量，S1F4 的值按序给变量。寄存器为名表中的 SVID 或 SVNAME，名表外的、
    /// 设备答空项、数组或列表的变量为 Bad。数据消息的会话号为 DeviceNo；T3 为数据应答超时，T6 为控制应答超时，
    /// T8 为消息内字节间超时（秒）；LinkTest 秒（大于0）内没发过消息时发 linktest.req；读应答时答设备的 linktest.req，
    /// 设备的 separate.req 断开链路。状态变量只读
    /// </summary>
    public class SECSDevice : BaseDevice
    {
        /// <summary>
        /// HSMS SType values for control messages; data messages use SType 0.
        /// </summary>
        private const int SelectReq = 1, LinktestReq = 5, LinktestRsp = 6, SeparateReq = 9;
        /// <summary>
        /// A list header with one length byte and zero items, sent as the body of S1F13 and S1F11;
        /// for S1F11 an empty list asks for every status variable.
        /// </summary>
        private static readonly byte[] EmptyList = { 0x01, 0x00 };

        private TcpClient _client;
        private NetworkStream _stream;
        /// <summary>
        /// Each request takes the next value, and only the reply carrying it is returned.
        /// </summary>
        private uint _system;
        /// <summary>
        /// Refreshed by every send; ReadTags compares it with LinkTest to decide when a link test
        /// is due.
        /// </summary>
        private DateTime _lastSent;
        private List<string> _names = new List<string>();
        /// <summary>
        /// Both the SVID text and the SVNAME map to the SVID item's raw bytes, header included, so
        /// S1F3 can send the SVID back in the device's own format. The two keys share one array
        /// instance.
        /// </summary>
        private Dictionary<string, byte[]> _svids = new Dictionary<string, byte[]>();

        public SECSDevice()
        {
            ProtocolConfig = new SECSConfig();
        }

        private SECSConfig Config
        {
            get { return ProtocolConfig as SECSConfig ?? new SECSConfig(); }
        }

        /// <summary>
        /// 设备上次连接时 S1F12 给出的状态变量名
        /// </summary>
        public List<string> GetStatusVariableName()
        {
            return _names;
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = 5000 } };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            if (!(channel?.RemoteConfig is NetConfig remote))
            {
                return false;
            }
            var client = new TcpClient();
            // Waits Timeout milliseconds, or 3000 when Timeout is not positive. On timeout the
            // client is disposed and nothing is kept.
            if (!client.ConnectAsync(remote.Ip, remote.Port).Wait(Timeout > 0 ? Timeout : 3000))
            {
                client.Dispose();
                return false;
            }
            // These are set before any message is sent, because Transact writes through _stream
            // and Disconnect disposes _client.
            _client = client;
            _stream = client.GetStream();
            // reply[3] of select.rsp is the select status; anything but 0 refuses the session.
            if (Transact(SelectReq, 0, 0, new byte[0])[3] != 0)
            {
                return false;
            }
            var offset = 10;
            // The reply body starts at offset 10, after the message header. S1F14 must be a list
            // whose first item is COMMACK 0.
            if (!(Decode(Transact(0, 1, 13, EmptyList), ref offset) is List<object> commack && Equals(commack[0], (byte)0)))
            {
                return false;
            }
            var namelist = Transact(0, 1, 11, EmptyList);
            offset = 10;
            var names = new List<string>();
            var svids = new Dictionary<string, byte[]>();
            // Each S1F12 entry is a list of SVID, SVNAME and UNITS. The entry header is skipped,
            // the SVID bytes are copied with their header, and UNITS is decoded only to move past
            // it.
            for (int i = 0, count = Length(namelist, ref offset); i < count; i++)
            {
                Length(namelist, ref offset);
                var start = offset;
                // The SVID may be numeric or text, so a U4 item of 1001 becomes the key "1001".
                var svid = Convert.ToString(Decode(namelist, ref offset));
                var raw = namelist.Skip(start).Take(offset - start).ToArray();
                var name = Convert.ToString(Decode(namelist, ref offset));
                Decode(namelist, ref offset);
                names.Add(name);
                svids[svid] = raw;
                // A repeated SVID or name, or a name equal to another entry's SVID text,
                // overwrites the earlier mapping, so the later entry wins.
                svids[name] = raw;
            }
            // The tables are replaced only after the whole reply has parsed.
            _names = names;
            _svids = svids;
            return true;
        }

        protected override void Disconnect()
        {
            _client?.Dispose();
            _client = null;
            _stream = null;
        }

        protected override bool ReadTags()
        {
            // Every request, each cycle's S1F3 included, resets the timer, so a link test goes out
            // only when polling is slower than LinkTest seconds.
            if (Config.LinkTest > 0 && (DateTime.UtcNow - _lastSent).TotalSeconds >= Config.LinkTest)
            {
                Transact(LinktestReq, 0, 0, new byte[0]);
            }
            // Only tags whose trimmed register is a table key are polled; the others go Bad
            // without a request.
            var tags = IoTags.Where(t => t.Address?.Register != null && _svids.ContainsKey(t.Address.Register.Trim())).ToList();
            foreach (var tag in IoTags.Except(tags))
            {
                tag.UpdateQuality((ushort)DataQuality.Bad);
            }
            if (tags.Count == 0)
            {
                return true;
            }
            // Distinct and IndexOf compare arrays by reference. Because an SVID and its name share
            // one array, tags addressing one variable both ways produce a single request entry.
            var ids = tags.Select(t => _svids[t.Address.Register.Trim()]).Distinct().ToList();
            var reply = Transact(0, 1, 3, new S1F3 { SVIDs = ids }.Encoding().ToArray());
            var offset = 10;
            // reply[3] is the function. Any reply other than F4 leaves values null, so every
            // polled tag goes Bad.
            var values = reply[3] == 4 ? Decode(reply, ref offset) as List<object> : null;
            foreach (var tag in tags)
            {
                // Values match tags by position in the request. A missing position, an empty or
                // array item (null from Decode), or a list marks the tag Bad.
                var value = values?.ElementAtOrDefault(ids.IndexOf(_svids[tag.Address.Register.Trim()]));
                if (value == null || value is List<object>)
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                }
                else
                {
                    tag.UpdateValue(value, (ushort)DataQuality.Good);
                }
            }
            return true;
        }

        /// <summary>
        /// 发一个请求（sType 0 为数据消息 SxFy 带 W 位，其余为控制消息），返回系统字节相同的应答（10字节头加消息体）
        /// </summary>
        private byte[] Transact(int sType, int stream, int function, byte[] body)
        {
            // Layout: length, session ID (DeviceNo for data, FFFF for control), stream with W bit
            // 80 or 0, function, PType 0, SType, then system bytes. For example, S1F3 to DeviceNo
            // 0 has header bytes 00 00 81 03 00 00.
            var system = ++_system;
            var message = new byte[14 + body.Length];
            BinaryPrimitives.WriteInt32BigEndian(message, 10 + body.Length);
            BinaryPrimitives.WriteUInt16BigEndian(message.AsSpan(4), (ushort)(sType == 0 ? Config.DeviceNo : 0xFFFF));
            message[6] = (byte)(sType == 0 ? stream | 0x80 : 0);
            message[7] = (byte)function;
            message[9] = (byte)sType;
            BinaryPrimitives.WriteUInt32BigEndian(message.AsSpan(10), system);
            body.CopyTo(message, 14);
            _stream.Write(message);
            _lastSent = DateTime.UtcNow;
            while (true)
            {
                // Received messages lack the length prefix, so reply[5] is the SType and
                // reply[6..9] the system bytes. Each wait uses T3 for data and T6 for control, and
                // a message with other system bytes is read and dropped without reply.
                var reply = Receive(Milliseconds(sType == 0 ? Config.T3 : Config.T6));
                if (reply[5] == LinktestReq)
                {
                    // The response echoes the device's header, keeping its system bytes, and the
                    // loop then keeps waiting for this request's reply.
                    reply[5] = LinktestRsp;
                    _stream.Write(new byte[] { 0, 0, 0, 10 }.Concat(reply.Take(10)).ToArray());
                }
                else if (reply[5] == SeparateReq)
                {
                    throw new IOException("设备断开 HSMS 链路");
                }
                else if (BinaryPrimitives.ReadUInt32BigEndian(reply.AsSpan(6)) == system)
                {
                    return reply;
                }
            }
        }

        /// <summary>
        /// 读一条消息：等长度 timeout 毫秒，其后的字节按 T8
        /// </summary>
        private byte[] Receive(int timeout)
        {
            var length = new byte[4];
            // The wait for the length prefix uses the caller's timeout; each read of the message
            // body uses T8.
            _stream.ReadTimeout = timeout;
            _stream.ReadExactly(length);
            var message = new byte[BinaryPrimitives.ReadInt32BigEndian(length)];
            _stream.ReadTimeout = Milliseconds(Config.T8);
            _stream.ReadExactly(message);
            return message;
        }

        private static int Milliseconds(double seconds)
        {
            // Zero or negative means no limit. For example, T3 of 45 gives 45000.
            return seconds > 0 ? (int)(seconds * 1000) : System.Threading.Timeout.Infinite;
        }

        /// <summary>
        /// 数据项头（SEMI E5：格式字节的低两位为长度字节数）：返回长度（列表为子项数），offset 移到数据
        /// </summary>
        private static int Length(byte[] data, ref int offset)
        {
            // For example, format byte 41 followed by 05 gives 5 and moves the offset by 2. Low
            // bits 0 give 0 and move the offset by 1.
            var length = 0;
            for (var i = 1; i <= (data[offset] & 3); i++)
            {
                length = length << 8 | data[offset + i];
            }
            offset += 1 + (data[offset] & 3);
            return length;
        }

        /// <summary>
        /// 解出一个数据项：列表为 List&lt;object&gt;，A/J 为字符串，单值的数值、布尔、二进制项为其值，空项或数组为 null
        /// </summary>
        private static object Decode(byte[] data, ref int offset)
        {
            // The format code is the format byte without its two length bits, and the switches
            // below use the octal codes of SEMI E5 written in decimal, so U1 (octal 51) is 41.
            var format = data[offset] >> 2;
            var length = Length(data, ref offset);
            if (format == 0)
            {
                var list = new List<object>();
                for (var i = 0; i < length; i++)
                {
                    list.Add(Decode(data, ref offset));
                }
                return list;
            }
            // Offset moves past the data before the format is examined, so the walk stays aligned
            // even when the item yields null.
            var item = data.AsSpan(offset, length);
            offset += length;
            if (format == 0x10 || format == 0x11)
            {
                return Encoding.ASCII.GetString(item);
            }
            // 8 bytes for I8, F8 and U8; 4 for I4, F4 and U4; 2 for I2 and U2; 1 otherwise. Any
            // other length, zero included, is an empty item or an array.
            var size = format switch { 24 or 32 or 40 => 8, 28 or 36 or 44 => 4, 26 or 42 => 2, _ => 1 };
            if (length != size)
            {
                return null;
            }
            // For example, A5 01 07 is U1 (165 >> 2 = 41) with length 1, so it gives byte 7. The
            // default arm returns the single byte for binary, U1 and other one-byte codes.
            return format switch
            {
                9 => item[0] != 0,
                24 => BinaryPrimitives.ReadInt64BigEndian(item),
                25 => (sbyte)item[0],
                26 => BinaryPrimitives.ReadInt16BigEndian(item),
                28 => BinaryPrimitives.ReadInt32BigEndian(item),
                32 => BinaryPrimitives.ReadDoubleBigEndian(item),
                36 => BinaryPrimitives.ReadSingleBigEndian(item),
                40 => BinaryPrimitives.ReadUInt64BigEndian(item),
                42 => BinaryPrimitives.ReadUInt16BigEndian(item),
                44 => BinaryPrimitives.ReadUInt32BigEndian(item),
                _ => item[0]
            };
        }
    }
}
