/*
 * Reads and writes PLC memory through Host Link FINS frames over a link from ChannelLink. TryParse
 * turns each register into a 6-hex-character area, address and bit field, WordCount chooses
 * between bit access and a word count, Transact sends the framed command and validates the reply,
 * and Decode or Encode convert data with the word order swapped. Reads go one request per tag.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SCADA.Comm;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.FINSSerial
{
    /// <summary>
    /// 欧姆龙 PLC（Host Link 上的 FINS，"@00FA...FCS*\r"，单元号 00）：读存储区 0101、写存储区 0102。
    /// 变量寄存器为区加字地址，可带".位"：DM100（或 D100）、CIO10.05（或 10.05）、W3、H0.01；
    /// 布尔变量按位访问（位号取寄存器的".位"，没有时取 Address.BitNo），其余按字，多字值低字在前，
    /// 字符串为 Length 字节、按 FINSSerialConfig.StringFormat 编码。通道为串口或网络（透传）
    /// </summary>
    public class FINSSerialDevice : BaseDevice
    {
        /// <summary>
        /// The area prefix is optional, and a register without one falls to the default branch in
        /// TryParse; the group after the dot is the bit number.
        /// </summary>
        private static readonly Regex RegisterPattern = new Regex(@"^(DM|D|CIO|W|H)?(\d+)(?:\.(\d+))?$", RegexOptions.IgnoreCase);
        private IComm _comm;

        public FINSSerialDevice()
        {
            ProtocolConfig = new FINSSerialConfig();
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new SerialChannel
            {
                Name = "Channel1",
                LocalConfig = new SerialConfig { ComPort = "COM1", BaudRate = 9600, DataBits = 7, Parity = System.IO.Ports.Parity.Even, StopBits = System.IO.Ports.StopBits.Two }
            };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            // Timeout defaults to 2000 ms; a null link makes Connect fail.
            _comm = ChannelLink.Comm(channel, Timeout > 0 ? Timeout : 2000);
            return _comm != null;
        }

        protected override void Disconnect()
        {
            _comm?.Dispose();
            _comm = null;
        }

        /// <summary>
        /// 逐个变量读；PLC 无应答、FCS 错或结束码非 0000 时该变量为 Bad，链路断开时重连
        /// </summary>
        protected override bool ReadTags()
        {
            foreach (var tag in IoTags)
            {
                object value = null;
                if (TryParse(tag, out string area))
                {
                    var words = WordCount(tag);
                    // A bit read asks for one element and expects 2 data characters, 01 or 00; a
                    // word read expects 4 characters per word. Example: a two-word DM100 tag sends
                    // 0101 82006400 0002 and expects 8 characters.
                    var data = Transact("0101" + area + (words == 0 ? "0001" : words.ToString("X4")), words == 0 ? 2 : words * 4);
                    value = data == null ? null : words == 0 ? data == "01" : Decode(tag, Convert.FromHexString(data));
                }
                if (value == null)
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                }
                else
                {
                    tag.UpdateValue(value, (ushort)DataQuality.Good);
                }
            }
            // Per-tag failures only mark tags Bad; the return is false only when the link reports
            // UnConnect.
            return _comm.ConnectState != ConnectStates.UnConnect;
        }

        protected override bool WriteTag(IIOTag tag, object value)
        {
            if (!TryParse(tag, out string area))
            {
                return false;
            }
            var words = WordCount(tag);
            // A bit write sends count 0001 followed by 01 or 00; a word write sends the word count
            // and the encoded bytes as hex, in the same word order a read decodes.
            var data = words == 0 ? "0001" + ((bool)IOAddress.ChangeType(value, typeof(bool)) ? "01" : "00") : words.ToString("X4") + Convert.ToHexString(Encode(tag, value));
            return Transact("0102" + area + data, 0) != null;
        }

        /// <summary>
        /// 区码、字地址、位号（6 个十六进制字符）；布尔变量用位区码，其余用字区码（位区码 + 0x80）
        /// </summary>
        private static bool TryParse(IIOTag tag, out string area)
        {
            area = null;
            var match = RegisterPattern.Match(tag.Address?.Register?.Trim() ?? string.Empty);
            if (!match.Success || !int.TryParse(match.Groups[2].Value, out int word) || word > 0xFFFF)
            {
                return false;
            }
            int code;
            switch (match.Groups[1].Value.ToUpperInvariant())
            {
                case "DM":
                case "D": code = 0x02; break;
                case "W": code = 0x31; break;
                case "H": code = 0x32; break;
                default: code = 0x30; break;
            }
            var isBit = tag.Address.DataType == DataType.Bool;
            var bit = isBit ? match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : tag.Address.BitNo : 0;
            // Example: DM100 on an Int16 tag gives 82 (0x02 | 0x80), 0064 and 00, so 82006400; a
            // Bool tag on 10.05 gives 30000A05.
            area = (isBit ? code : code | 0x80).ToString("X2") + word.ToString("X4") + bit.ToString("X2");
            // Bit numbers of 16 and above fail the parse, even though area has already been set.
            return bit < 16;
        }

        /// <summary>
        /// 字数；布尔变量（按位访问）为 0
        /// </summary>
        private static int WordCount(IIOTag tag)
        {
            return tag.Address.DataType == DataType.Bool ? 0 : WordCodec.WordCount(tag);
        }

        private StringFormat Format
        {
            get { return (ProtocolConfig as FINSSerialConfig)?.StringFormat ?? StringFormat.ASCII; }
        }

        /// <summary>
        /// 多字数值低字在前：倒换字序后按大端取值
        /// </summary>
        private static byte[] SwapWords(byte[] data)
        {
            // Reverses the order of the 2-byte words while keeping the bytes inside each word: A B
            // C D becomes C D A B.
            return Enumerable.Range(0, data.Length / 2).Reverse().SelectMany(i => new[] { data[2 * i], data[2 * i + 1] }).ToArray();
        }

        /// <summary>
        /// 字符串不倒换字序（Unicode 为每字一个字符，高字节在前）
        /// </summary>
        private object Decode(IIOTag tag, byte[] data)
        {
            return WordCodec.Decode(tag, tag.Address.DataType == DataType.String ? data : SwapWords(data), true, Format);
        }

        private byte[] Encode(IIOTag tag, object value)
        {
            var data = WordCodec.Encode(tag, value, true, Format);
            return tag.Address.DataType == DataType.String ? data : SwapWords(data);
        }

        /// <summary>
        /// 一次 Host Link FINS 请求应答：fins 为命令码加参数（十六进制文本），dataLength 为应答数据的字符数。
        /// 返回应答数据；无应答、FCS 错、命令码不符或结束码非 0000 时为 null
        /// </summary>
        private string Transact(string fins, int dataLength)
        {
            var text = "@00FA000000000" + fins;
            text += Fcs(text) + "*\r";
            // 应答头 23 字符："@00FA" 结束码(2) ICF DA2 SA2 SID 命令码(4) FINS 结束码(4)；其后数据、FCS、"*\r"
            var response = new ResponseInfo(ResponseType.LengthAndUnknownLength)
            {
                Length = 23,
                ComputeLengthFromData = head => (Encoding.ASCII.GetString(head.ToArray(), 19, 4) == "0000" ? dataLength : 0) + 4
            };
            // After the 23-character header the link reads dataLength plus 4 more characters (FCS
            // and "*\r") when the FINS end code at characters 19 to 22 is 0000, otherwise only
            // those 4.
            var reply = _comm.ReadBytes(Encoding.ASCII.GetBytes(text), response);
            var answer = reply == null ? null : Encoding.ASCII.GetString(reply.ToArray());
            // A good reply is 23 + dataLength + 4 characters and characters 15 to 22 must echo the
            // command code followed by end code 0000; reading one word therefore expects 31
            // characters.
            if (answer == null || answer.Length != 27 + dataLength || !answer.StartsWith("@00FA00") || answer.Substring(15, 8) != fins.Substring(0, 4) + "0000"
                || !answer.EndsWith("*\r") || answer.Substring(answer.Length - 4, 2) != Fcs(answer.Substring(0, answer.Length - 4)))
            {
                return null;
            }
            return answer.Substring(23, dataLength);
        }

        /// <summary>
        /// 帧校验：各字符异或，两位十六进制
        /// </summary>
        private static string Fcs(string text)
        {
            // Example: for "@00" the codes 0x40, 0x30, 0x30 XOR to 0x40, giving "40".
            return text.Aggregate(0, (x, c) => x ^ c).ToString("X2");
        }
    }
}
