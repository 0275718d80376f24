/*
 * Polls and writes a MEWTOCOL-COM device over a byte stream. ReadTags reads data-register tags in
 * merged blocks sorted by word and reads contact tags one at a time; WriteTag sends one write per
 * tag. Every exchange goes through Transact, which frames the command with station number and BCC,
 * reads the reply up to its carriage return and checks it against the request. An error reply from
 * the device marks the affected tags Bad, while a broken or mismatched reply throws out of the
 * poll.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.MEWTOCOL
{
    /// <summary>
    /// 松下 MEWTOCOL-COM 设备（网络通道为 TCP，串口通道为串口）。帧为 "%站号#命令" 加 BCC 与回车，
    /// 正常应答为 "%站号$"，错误应答为 "%站号!错误码"。变量寄存器：数据寄存器 "DT100"（RD/WD 读写，
    /// 每字低字节在前、多字低字在前，相邻变量按 MaxPackageLength 字合并读，字符串按 StringFormat），
    /// 触点 "X1A"、"Y0"、"R10F"（字号十进制、末位为十六进制位号，RCS/WCS 读写，为布尔值）
    /// </summary>
    public class MEWTOCOLDevice : StreamDevice
    {
        public MEWTOCOLDevice()
        {
            ProtocolConfig = new MEWTOCOLConfig();
        }

        private MEWTOCOLConfig Config
        {
            // Any other config object falls back to a fresh default on every access, so settings
            // made on it are not kept.
            get { return ProtocolConfig as MEWTOCOLConfig ?? new MEWTOCOLConfig(); }
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = 9094 } };
        }

        protected override bool ReadTags()
        {
            var words = new List<KeyValuePair<IIOTag, int>>();
            foreach (var tag in IoTags)
            {
                if (!TryParse(tag.Address, out char area, out int number))
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                }
                else if (area == 'D')
                {
                    words.Add(new KeyValuePair<IIOTag, int>(tag, number));
                }
                else
                {
                    var data = Transact("RCS" + Contact(area, number));
                    // Only the reply data "1" reads as true; an error reply marks the tag Bad.
                    Update(tag, data == null ? null : (data == "1"));
                }
            }
            words = words.OrderBy(w => w.Value).ToList();
            for (int i = 0; i < words.Count;)
            {
                int start = words[i].Value, end = start + WordCodec.WordCount(words[i].Key) - 1, next = i + 1;
                // Greedy merge over the sorted words: a block grows while its span end - start
                // stays under MaxPackageLength. With a limit of 10, DT100 (2 words), DT105 (1) and
                // DT112 (1) give one read of DT100 to DT105 (span 5) and a second read of DT112
                // alone, because a span of 12 would reach the limit.
                for (; next < words.Count && Math.Max(end, words[next].Value + WordCodec.WordCount(words[next].Key) - 1) - start < Config.MaxPackageLength; next++)
                {
                    end = Math.Max(end, words[next].Value + WordCodec.WordCount(words[next].Key) - 1);
                }
                var data = Transact($"RDD{start:D5}{end:D5}");
                for (; i < next; i++)
                {
                    var tag = words[i].Key;
                    // Each word is four hex characters in the reply, so a tag's slice starts at
                    // (word - start) * 4. A failed block read marks every tag in the block Bad.
                    Update(tag, data == null ? null : WordCodec.Decode(tag, Convert.FromHexString(data.Substring((words[i].Value - start) * 4, WordCodec.WordCount(tag) * 4)), false, Config.StringFormat));
                }
            }
            // Link failures leave through an exception from Transact, so reaching this line always
            // reports success.
            return true;
        }

        protected override bool WriteTag(IIOTag tag, object value)
        {
            if (!TryParse(tag.Address, out char area, out int number))
            {
                return false;
            }
            if (area != 'D')
            {
                return Transact("WCS" + Contact(area, number) + (Convert.ToBoolean(value) ? "1" : "0")) != null;
            }
            var data = WordCodec.Encode(tag, value, false, Config.StringFormat);
            // The end word follows from the encoded length: 4 bytes at DT100 give "WDD0010000101"
            // followed by 8 hex characters.
            return Transact($"WDD{number:D5}{number + data.Length / 2 - 1:D5}{Convert.ToHexString(data)}") != null;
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
        /// DT 为区 'D'、number 为字号（布尔变量不放在 DT 中）；X/Y/R 的 number 为 字号*16+位号
        /// </summary>
        private static bool TryParse(IOAddress address, out char area, out int number)
        {
            var register = address?.Register?.Trim().ToUpperInvariant() ?? string.Empty;
            area = register.Length > 1 ? register[0] : ' ';
            number = 0;
            if (register.StartsWith("DT"))
            {
                // DT numbers are plain decimal digits up to 99999, with no sign or spaces.
                return address.DataType != DataType.Bool && int.TryParse(register.Substring(2), NumberStyles.None, CultureInfo.InvariantCulture, out number) && number <= 99999;
            }
            // For X, Y and R, the middle part is the decimal word (at most 999) and the last
            // character the hex bit. "R10F" gives 10 * 16 + 15 = 175, and the two-character "X1"
            // has word 0, giving 1.
            var word = register.Length > 2 ? register.Substring(1, register.Length - 2) : "0";
            if ("XYR".IndexOf(area) < 0 || !int.TryParse(word, NumberStyles.None, CultureInfo.InvariantCulture, out int w) || w > 999
                || !int.TryParse(register.Substring(register.Length - 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int bit))
            {
                return false;
            }
            number = w * 16 + bit;
            return true;
        }

        /// <summary>
        /// 触点代码与4位地址：3位十进制字号加1位十六进制位号，如 "R010F"
        /// </summary>
        private static string Contact(char area, int number)
        {
            // 175 gives "R" + "010" + "F" = "R010F".
            return area + (number / 16).ToString("D3") + (number % 16).ToString("X");
        }

        /// <summary>
        /// 异或校验：从 '%' 到校验码前一字符，两位十六进制
        /// </summary>
        private static string Bcc(string frame)
        {
            return frame.Aggregate(0, (bcc, c) => bcc ^ c).ToString("X2");
        }

        /// <summary>
        /// 一次请求应答：返回正常应答中命令码后的数据；设备返回错误应答时为 null，链路错误抛出
        /// </summary>
        private string Transact(string command)
        {
            var frame = "%" + Config.DeviceNo.ToString("D2") + "#" + command;
            Stream.Write(Encoding.ASCII.GetBytes(frame + Bcc(frame) + "\r"));
            var reply = new StringBuilder();
            for (int b = Stream.ReadByte(); b != '\r'; b = Stream.ReadByte())
            {
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                reply.Append((char)b);
            }
            var text = reply.ToString();
            // A reply must be at least "%", station, type and BCC (6 characters), come from the
            // same station, and carry a matching BCC over everything before it. A normal reply
            // must also echo the first two command letters, for example "RD" for "RDD...".
            if (text.Length < 6 || text[0] != '%' || text.Substring(1, 2) != frame.Substring(1, 2) || Bcc(text.Substring(0, text.Length - 2)) != text.Substring(text.Length - 2)
                || text[3] == '$' && (text.Length < 8 || text.Substring(4, 2) != command.Substring(0, 2)))
            {
                throw new InvalidDataException("MEWTOCOL 应答与请求不对应");
            }
            // Any type character other than '$' counts as a device error and gives null. For
            // "%01$RD6300" plus BCC, the data is "6300": the six leading characters and the two
            // BCC characters are cut off.
            return text[3] == '$' ? text.Substring(6, text.Length - 8) : null;
        }
    }
}
