/*
 * Polls an MP-series PLC over extended MEMOBUS on a TCP stream. ReadTags turns each tag register
 * into a sub-function code and start address with TryParse, then groups tags by code. It sorts
 * each group by address and cuts it into blocks whose span stays within the package limit.
 * ReadBlock sends one request per block through Transact and slices the reply among that block's
 * tags. WriteTag reuses TryParse and sends a single write. Transact frames each request, then
 * reads exactly one reply from the stream and checks it against the request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.Memobus
{
    /// <summary>
    /// 安川 MP 系列 PLC，以太网扩展 MEMOBUS（218 头加 MFC 20H 与 SFC，地址、数量、数据均低字节在前）。
    /// 变量寄存器按安川写法：MW 十进制字号（"MW00100"），IW 十六进制字号（"IW0010"），
    /// MB 十进制字号加一位十六进制位号（"MB00100A"），IB 十六进制字号加位号（"IB0010A"）；
    /// 字数由数据类型定（字符串为 Length 字节，按 StringFormat 编码），多字低字在前。
    /// 同区相邻变量合并读取，每次不超过 MaxPackageLength 字；DeviceNo 为目的 CPU 号。MW、MB 可写
    /// </summary>
    public class MemobusDevice : StreamDevice
    {
        /// <summary>
        /// The four read codes are the ones TryParse assigns. Codes up to ReadInputRelays (0x01,
        /// 0x02) are the bit areas, and ReadTags, ReadBlock and WriteTag all rely on that
        /// comparison. Write codes exist only for the coil and holding areas.
        /// </summary>
        private const int ReadCoils = 0x01, ReadInputRelays = 0x02, ReadHoldingRegisters = 0x09, ReadInputRegisters = 0x0A, WriteHoldingRegisters = 0x0B, WriteCoils = 0x0F;

        /// <summary>
        /// Request serial counter. Only its low byte is sent and compared, so it wraps every 256
        /// requests.
        /// </summary>
        private int _serial;

        public MemobusDevice()
        {
            ProtocolConfig = new MemobusConfig();
        }

        private MemobusConfig Config
        {
            get { return ProtocolConfig as MemobusConfig ?? new MemobusConfig(); }
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new NetChannel
            {
                Name = "Channel1",
                LocalConfig = new NetConfig { Role = NetRole.Server },
                RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = 10001, Role = NetRole.Client }
            };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            // Only network channels are accepted, because Transact writes TCP frames with the 218
            // header.
            if (!(channel?.RemoteConfig is NetConfig))
            {
                return false;
            }
            return base.Connect(channel);
        }

        protected override bool ReadTags()
        {
            var items = new List<(IIOTag Tag, int Sfc, int Start, int Count)>();
            foreach (var tag in IoTags)
            {
                if (!TryParse(tag.Address, out int sfc, out int start))
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                    continue;
                }
                // A bit tag occupies one address, and a word tag occupies as many words as
                // WordCodec says its type needs.
                items.Add((tag, sfc, start, sfc <= ReadInputRelays ? 1 : WordCodec.WordCount(tag)));
            }
            foreach (var area in items.GroupBy(x => x.Sfc))
            {
                // The limit is in the area's own units. With MaxPackageLength 100, word areas span
                // up to 100 words and bit areas up to 1600 bits; values below 1 are raised to 1.
                var limit = Math.Max(1, (int)Config.MaxPackageLength) * (area.Key <= ReadInputRelays ? 16 : 1);
                var block = new List<(IIOTag Tag, int Sfc, int Start, int Count)>();
                foreach (var item in area.OrderBy(x => x.Start))
                {
                    // A block is flushed when adding the item would push its span, measured from
                    // the block's first start, past the limit. With limit 100 and a block starting
                    // at 0, an item at 90 with count 4 (span 94) joins, but one at 98 with count 4
                    // (span 102) starts a new block. An item larger than the limit on its own
                    // still forms a block.
                    if (block.Count > 0 && item.Start + item.Count - block[0].Start > limit)
                    {
                        ReadBlock(block);
                        block.Clear();
                    }
                    block.Add(item);
                }
                // Every group has at least one item and a flush is always followed by an Add, so
                // this last block is never empty.
                ReadBlock(block);
            }
            return true;
        }

        /// <summary>
        /// 一次读出同区一段连续地址，分给段内各变量；设备返回异常时段内变量质量为 Bad
        /// </summary>
        private void ReadBlock(List<(IIOTag Tag, int Sfc, int Start, int Count)> block)
        {
            var sfc = block[0].Sfc;
            var start = block[0].Start;
            // The count reaches the furthest end in the block, so gaps between tags are read too.
            // For example, tags at 10 (2 words) and 15 (1 word) read 6 words starting at 10.
            var data = Transact(sfc, start, block.Max(x => x.Start + x.Count) - start, null);
            foreach (var (tag, _, first, count) in block)
            {
                var offset = first - start;
                if (data == null)
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                }
                else
                {
                    // Bits are packed low bit first in each byte, so bit offset 11 is byte 1, bit
                    // 3. Each word takes 2 bytes, so word offset 3 starts at byte 6.
                    tag.UpdateValue(sfc <= ReadInputRelays ? (data[offset / 8] >> offset % 8 & 1) == 1 : WordCodec.Decode(tag, data.Skip(offset * 2).Take(count * 2).ToArray(), false, Config.StringFormat), (ushort)DataQuality.Good);
                }
            }
        }

        protected override bool WriteTag(IIOTag tag, object value)
        {
            // The input areas IW and IB are read-only, so writing them or an unparsable register
            // fails without sending a request.
            if (!TryParse(tag.Address, out int sfc, out int start) || sfc == ReadInputRelays || sfc == ReadInputRegisters)
            {
                return false;
            }
            if (sfc == ReadCoils)
            {
                // A coil write carries one bit as a single data byte of 0 or 1.
                return Transact(WriteCoils, start, 1, new[] { (byte)(Convert.ToBoolean(value) ? 1 : 0) }) != null;
            }
            var data = WordCodec.Encode(tag, value, false, Config.StringFormat);
            // The word count comes from the encoded byte length. A null reply, meaning a device
            // exception, counts as a failed write.
            return Transact(WriteHoldingRegisters, start, data.Length / 2, data) != null;
        }

        /// <summary>
        /// 寄存器解析为读它的 SFC 与起始地址（字号，位区为字号×16+位号）
        /// </summary>
        private static bool TryParse(IOAddress address, out int sfc, out int start)
        {
            // A null address or register becomes an empty string, matches no case, and leaves
            // start at -1.
            var register = address?.Register?.Trim().ToUpperInvariant() ?? string.Empty;
            var digits = register.Length > 2 ? register.Substring(2) : string.Empty;
            const NumberStyles hex = NumberStyles.AllowHexSpecifier;
            sfc = 0;
            start = -1;
            // The first two characters select the area. Any other prefix, or a register of two
            // characters or fewer, leaves start at -1, so the method returns false.
            switch (register.Length > 2 ? register.Substring(0, 2) : register)
            {
                case "MW":
                    sfc = ReadHoldingRegisters;
                    // MW word numbers are decimal, so "MW00100" gives 100.
                    start = int.TryParse(digits, NumberStyles.None, null, out int mw) ? mw : -1;
                    break;
                case "IW":
                    sfc = ReadInputRegisters;
                    // IW word numbers are hex, so "IW0010" gives 16.
                    start = int.TryParse(digits, hex, null, out int iw) ? iw : -1;
                    break;
                case "MB":
                    sfc = ReadCoils;
                    // All but the last character form the decimal word, and the last is the hex
                    // bit. "MB00100A" gives 100 × 16 + 10 = 1610.
                    start = digits.Length > 1 && int.TryParse(digits.Substring(0, digits.Length - 1), NumberStyles.None, null, out int word)
                        && int.TryParse(digits.Substring(digits.Length - 1), hex, null, out int bit) ? word * 16 + bit : -1;
                    break;
                case "IB":
                    sfc = ReadInputRelays;
                    // The word and bit digits are parsed together as one hex number, which equals
                    // word × 16 + bit. "IB0010A" is 0x10A = 266 = 16 × 16 + 10.
                    start = digits.Length > 1 && int.TryParse(digits, hex, null, out int ib) ? ib : -1;
                    break;
            }
            // The start must fit the 16-bit address field of the request. An MB word above 4095
            // overflows it (4096 × 16 = 65536) and is rejected.
            return start >= 0 && start <= 0xFFFF;
        }

        /// <summary>
        /// 一次请求应答（218 头 11H 命令、19H 应答，序号对应）：返回应答中数量之后的数据；
        /// 设备返回异常（SFC 最高位置位）时为 null，链路错误抛出
        /// </summary>
        private byte[] Transact(int sfc, int address, int count, byte[] data)
        {
            // The application part is MFC 20H, then the SFC, the destination CPU number in the
            // high nibble, a zero byte, and the address and count, each low byte first. Write data
            // follows directly.
            var app = new List<byte> { 0x20, (byte)sfc, (byte)(Config.DeviceNo << 4), 0, (byte)address, (byte)(address >> 8), (byte)count, (byte)(count >> 8) };
            if (data != null)
            {
                app.AddRange(data);
            }
            var serial = ++_serial & 0xFF;
            // The total length counts the 12-byte header, the 2-byte application length and the
            // application bytes.
            var total = 14 + app.Count;
            var frame = new List<byte> { 0x11, (byte)serial, 0, 0, 0, 0, (byte)total, (byte)(total >> 8), 0, 0, 0, 0, (byte)app.Count, (byte)(app.Count >> 8) };
            frame.AddRange(app);
            Stream.Write(frame.ToArray());
            var head = new byte[12];
            Stream.ReadExactly(head);
            // The reply length sits in header bytes 6–7, low byte first, and includes the 12
            // header bytes already read.
            var body = new byte[(head[6] | head[7] << 8) - 12];
            Stream.ReadExactly(body);
            // A reply with the wrong serial, MFC or SFC throws instead of being used as data.
            if (head[0] != 0x19 || head[1] != serial || body[2] != 0x20 || (body[3] & 0x7F) != sfc)
            {
                throw new InvalidDataException("MEMOBUS 应答与请求不对应");
            }
            // The high bit of the echoed SFC flags a device exception. Otherwise the first 8 body
            // bytes are skipped: the length, MFC, SFC, CPU byte, zero byte and count.
            return (body[3] & 0x80) != 0 ? null : body.Skip(8).ToArray();
        }
    }
}
