/*
 * Reads and writes a Delta DVP PLC through the SCADA.Drive.Delta.DVPTcp driver, which polls
 * address ranges on its own thread. Connect builds the driver from the channel's link and
 * DVPConfig, then listens on the range each tag covers. ReadTags turns the latest word values into
 * tag values; WriteTag encodes a value into words and writes them directly. Range and Regs turn a
 * tag's register and data type into the driver's register entries, so reading and writing agree on
 * the words a tag owns. WordCodec handles multi-word and string layouts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SCADA.Comm;
using SCADA.Drive;
using SCADA.Drive.Delta;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.DVP
{
    /// <summary>
    /// 台达 DVP PLC：协议由 SCADA.Drive.Delta.DVPTcp 完成（Modbus TCP、RTU 或 ASCII，按 CommunicationModel；
    /// 站号为 DeviceNo，一次最多读 MaxPackageLength 个地址），通道为网络或串口。
    /// 变量寄存器为软元件，如 "D100"、"M10"、"X17"（X、Y 为八进制）；32 位与 64 位数据占相邻的字，低字在前；
    /// 字符串占 (Length+1)/2 个字，低字节在前，按 StringFormat 编码；字中的布尔变量取 Address.BitNo 位
    /// </summary>
    public class DVPDevice : BaseDevice
    {
        private DVPTcp _plc;

        public DVPDevice()
        {
            ProtocolConfig = new DVPConfig();
        }

        private DVPConfig Config
        {
            // A missing configuration, or one of another type, falls back to defaults on each read
            // instead of failing.
            get { return ProtocolConfig as DVPConfig ?? new DVPConfig(); }
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = 502 } };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            var comm = ChannelLink.Comm(channel);
            if (comm == null)
            {
                return false;
            }
            // CommunicationModel 与 DVPFrames 同序：TCP、RTU、ASCII
            _plc = new DVPTcp(comm, Config.DeviceNo) { Frame = (DVPFrames)Config.CommunicationModel };
            // Every register area is limited to MaxPackageLength addresses per request.
            _plc.RegAreas.ForEach(t => t.OnceReadCnt = Config.MaxPackageLength);
            // Range needs _plc for the area lookup, so it can only run after the driver is
            // created. Tags with unusable addresses are not polled, and identical ranges are
            // polled once.
            _plc.BeginListen(IoTags.Select(Range).Where(r => r != null).Distinct().ToList(), PollRate);
            return true;
        }

        protected override void Disconnect()
        {
            _plc?.Dispose();
            _plc = null;
        }

        /// <summary>
        /// PLC 的扫描线程读到的值；未连上时变量为 NotConnected，读失败时重连
        /// </summary>
        protected override bool ReadTags()
        {
            var connected = _plc.ConnectState == ConnectStates.Connected;
            foreach (var tag in IoTags)
            {
                var regs = Regs(tag);
                // A tag is Good only when every word it covers has been read at least once, so a
                // Float needs both of its words. Until then it shows Bad.
                if (connected && regs != null && regs.All(r => r != null && r.LastUpdateTime != default))
                {
                    tag.UpdateValue(Decode(tag, regs), (ushort)DataQuality.Good);
                }
                else
                {
                    tag.UpdateQuality((ushort)(connected ? DataQuality.Bad : DataQuality.NotConnected));
                }
            }
            return _plc.ConnectState != ConnectStates.UnConnect;
        }

        protected override bool WriteTag(IIOTag tag, object value)
        {
            var regs = Regs(tag);
            if (regs == null)
            {
                return false;
            }
            // Writes start at the first address of the tag's range.
            var name = regs[0].RegName;
            if (tag.Address.DataType != DataType.Bool)
            {
                var bytes = Encode(tag, value);
                // The encoded bytes are regrouped into 16-bit words, two bytes each, low byte
                // first on a little-endian machine. For example, an Int32 of 65538 gives bytes 02
                // 00 01 00 and the words 2, 1.
                return _plc.WriteReg(name, Enumerable.Range(0, bytes.Length / 2).Select(i => (int)BitConverter.ToInt16(bytes, 2 * i)).ToArray());
            }
            var on = Convert.ToBoolean(IOAddress.ChangeType(value, typeof(bool)));
            // Bit areas take 0 or 1 directly.
            if (regs[0].RegArea.RegDataType == RegDataType.Bit)
            {
                return _plc.WriteReg(name, on ? 1 : 0);
            }
            // A bool inside a word is read, changed at BitNo, and written back, so the other bits
            // are kept. A failed read returns false without writing. For example, word 5 with bit
            // 1 set becomes 7; word 5 with bit 2 cleared becomes 1.
            int? word = _plc.ReadReg(name);
            return word.HasValue && _plc.WriteReg(name, (short)(on ? word.Value | 1 << tag.Address.BitNo : word.Value & ~(1 << tag.Address.BitNo)));
        }

        /// <summary>
        /// 变量所占的地址名：如 Float 的 "D100" 为 "D100~D101"；不是 DVP 软元件地址时为 null
        /// </summary>
        private string Range(IIOTag tag)
        {
            var register = tag.Address?.Register?.Trim();
            var area = string.IsNullOrEmpty(register) ? null : _plc.GetRegArea(register);
            if (area == null)
            {
                return null;
            }
            int start;
            try
            {
                // Only the lowest address of what RangeParse returns is used as the start.
                start = TagExtersion.RangeParse(register, area.AddressType).Min;
            }
            catch (FormatException)
            {
                return null;
            }
            // The end address is start plus WordCount minus 1. Both addresses are written back in
            // the area's own notation.
            return TagExtersion.IntToAddr(start, area) + "~" + TagExtersion.IntToAddr(start + WordCodec.WordCount(tag) - 1, area);
        }

        private List<RegInfo> Regs(IIOTag tag)
        {
            var range = Range(tag);
            // Expands the range into one RegInfo per address, looked up by the names the driver
            // returns for that range.
            return range == null ? null : _plc.GetRegisters(range).Keys.Select(k => _plc[k]).ToList();
        }

        private object Decode(IIOTag tag, List<RegInfo> regs)
        {
            // A bool uses only the first word.
            var value = regs[0].Value.Value;
            if (tag.Address.DataType == DataType.Bool)
            {
                // Shift binds tighter than &, so, for example, word 6 with BitNo 2 gives (6 >> 2)
                // & 1 = 1, which is true.
                return regs[0].RegArea.RegDataType == RegDataType.Bit ? value != 0 : (value >> tag.Address.BitNo & 1) == 1;
            }
            // Each word is cut to 16 bits and laid out low byte first before WordCodec decodes the
            // joined bytes.
            return WordCodec.Decode(tag, regs.SelectMany(r => BitConverter.GetBytes((short)r.Value.Value)).ToArray(), false, Config.StringFormat);
        }

        private byte[] Encode(IIOTag tag, object value)
        {
            var type = IOAddress.ConvertToType(tag.Address.DataType);
            // Byte, sbyte and untyped tags are converted to short, so they fill one word through
            // the default branch.
            var v = IOAddress.ChangeType(value, type == typeof(object) || type == typeof(sbyte) || type == typeof(byte) ? typeof(short) : type);
            byte[] bytes;
            switch (v)
            {
                // Hex strings are read as hex digit text, e.g. "0A1B" gives bytes 0A 1B.
                // Odd-length or non-hex text throws. Other strings are encoded through
                // TextEncoding.
                case string s: bytes = Config.StringFormat == StringFormat.Hex ? Convert.FromHexString(s) : TextEncoding().GetBytes(s); break;
                case int i: bytes = BitConverter.GetBytes(i); break;
                case uint u: bytes = BitConverter.GetBytes(u); break;
                case float f: bytes = BitConverter.GetBytes(f); break;
                case long l: bytes = BitConverter.GetBytes(l); break;
                case ulong ul: bytes = BitConverter.GetBytes(ul); break;
                case double d: bytes = BitConverter.GetBytes(d); break;
                case ushort us: bytes = BitConverter.GetBytes(us); break;
                // Remaining types, short included, become one 16-bit word through Convert.ToInt16.
                default: bytes = BitConverter.GetBytes(Convert.ToInt16(v)); break;
            }
            // The bytes are cut or zero-padded to exactly twice the tag's word count. For example,
            // a 10-character ASCII string on a 4-word tag keeps its first 8 bytes.
            var data = new byte[WordCodec.WordCount(tag) * 2];
            Array.Copy(bytes, data, Math.Min(bytes.Length, data.Length));
            return data;
        }

        private Encoding TextEncoding()
        {
            // Unicode selects UTF-16, and any other non-Hex format encodes as ASCII.
            return Config.StringFormat == StringFormat.Unicode ? System.Text.Encoding.Unicode : System.Text.Encoding.ASCII;
        }
    }
}
