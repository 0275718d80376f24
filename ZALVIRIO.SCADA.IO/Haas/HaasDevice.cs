/*
 * Polls a Haas control with Q commands over a serial or network stream from ChannelLink. ReadTags
 * maps each tag's register to a command and field through Points or, for a number, Q600, sends
 * each distinct command once per cycle through Query and picks the field from the comma-separated
 * reply. Time points are converted to seconds, and the busy Q500 reply is handled on its own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.CNC.Haas
{
    /// <summary>
    /// 哈斯数控，Machine Data Collection 的 Q 命令：CommunicationModel 为 Serial 时经通道的串口（RS-232），
    /// 为 Net 时经通道的 IP 与端口（以太网口，默认 5051）。请求为 ASCII "?Q100" 加回车换行，应答在 STX(0x02)
    /// 与 ETB(0x17) 之间，如 "SERIAL NUMBER, 1234567"。变量寄存器为浏览器中的标准 CNC 点名（有 Q 命令的点）
    /// 或宏/系统变量号（"#3027" 或 "3027"，经 Q600 读）；时间点（Q300、Q301、Q303 的 "时:分:秒"）换算为秒。
    /// 其余点名与 "INVALID"、"UNKNOWN" 应答为 Bad。变量只读
    /// </summary>
    public class HaasDevice : BaseCNCDevice
    {
        /// <summary>
        /// 点名对应的 Q 命令与应答中取值的字段（-1 为最后一个字段）
        /// </summary>
        private static readonly Dictionary<string, (string Command, int Field)> Points = new Dictionary<string, (string, int)>
        {
            ["SeriesNo"] = ("Q100", -1), ["Version"] = ("Q101", -1), ["CncType"] = ("Q102", -1), ["CurrentRunMode"] = ("Q104", -1),
            ["ToolNumber"] = ("Q201", -1), ["PowerOnTime"] = ("Q300", -1), ["AccumulateCuttingTime"] = ("Q301", -1),
            ["CuttingTimePerCycle"] = ("Q303", -1), ["PartCount"] = ("Q402", -1), ["ActSpindleSpeed"] = ("Q600 3027", -1),
            // Q500 应答 "PROGRAM, O00110, IDLE, PARTS, 5393"，循环中为 "STATUS, BUSY"
            ["MainProgram"] = ("Q500", 1), ["CurrentProgram"] = ("Q500", 1), ["Status"] = ("Q500", 2)
        };

        private IDisposable _link;
        private Stream _stream;

        private HaasConfig Config
        {
            get { return ProtocolConfig as HaasConfig ?? new HaasConfig(); }
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            if (Config.CommunicationModel == HaasCommunicationModel.Net)
            {
                return new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = 5051 } };
            }
            return new SerialChannel { Name = "Channel1", LocalConfig = new SerialConfig { ComPort = "COM1" } };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            // The channel must carry the config type for the chosen model: a NetConfig for Net, a
            // SerialConfig for Serial.
            if (Config.CommunicationModel == HaasCommunicationModel.Net ? !(channel?.RemoteConfig is NetConfig) : !(channel?.LocalConfig is SerialConfig))
            {
                return false;
            }
            // Timeout defaults to 3000 ms; _link owns the opened resource and is what Disconnect
            // disposes.
            _stream = ChannelLink.Open(channel, Timeout > 0 ? Timeout : 3000, out _link);
            return _stream != null;
        }

        protected override void Disconnect()
        {
            _link?.Dispose();
            _link = null;
            _stream = null;
        }

        /// <summary>
        /// 每个 Q 命令每周期问一次；循环中 Q500 不报程序名，程序变量保持上次的值
        /// </summary>
        protected override bool ReadTags()
        {
            var answers = new Dictionary<string, string[]>();
            foreach (var tag in IoTags)
            {
                var register = tag.Address?.Register?.Trim() ?? string.Empty;
                if (!Points.TryGetValue(register, out var point))
                {
                    var number = register.TrimStart('#');
                    // NumberStyles.None accepts only digits, so "#3027" and "3027" become Q600
                    // 3027 while any other name leaves Command null.
                    point = int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out _) ? ("Q600 " + number, -1) : (null, 0);
                }
                if (point.Command == null)
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                    continue;
                }
                if (!answers.TryGetValue(point.Command, out var fields))
                {
                    // Replies are cached per command for this cycle, so MainProgram and
                    // CurrentProgram share one Q500, and a null reply is cached too rather than
                    // asked again.
                    answers[point.Command] = fields = Query(point.Command);
                }
                if (fields == null)
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                }
                else if (fields[0] != "STATUS" || point.Field != 1)
                {
                    // Example: PROGRAM, O00110, IDLE, PARTS, 5393 gives MainProgram O00110 and
                    // Status IDLE; during STATUS, BUSY the program tags are skipped and Status
                    // takes the last field, BUSY.
                    var value = fields[point.Field < 0 || fields[0] == "STATUS" ? fields.Length - 1 : point.Field];
                    // Commands starting with Q30 fold h:m:s into seconds: 12:34:56 gives
                    // (12*60+34)*60+56 = 45296.
                    tag.UpdateValue(point.Command.StartsWith("Q30") ? value.Split(':').Aggregate(0, (s, p) => s * 60 + int.Parse(p, CultureInfo.InvariantCulture)) : value,
                        (ushort)DataQuality.Good);
                }
            }
            // Link errors from Query are thrown out of ReadTags rather than caught here.
            return true;
        }

        /// <summary>
        /// 一次问答：返回应答按逗号分开的字段；"INVALID"、"UNKNOWN" 或没有值的应答为 null，链路错误抛出
        /// </summary>
        private string[] Query(string command)
        {
            _stream.Write(Encoding.ASCII.GetBytes("?" + command + "\r\n"));
            var reply = new StringBuilder();
            var framed = false;
            // Bytes before STX are dropped, STX itself is not stored and an ETB counts only after
            // STX; end of stream throws instead of looping forever.
            for (int b = _stream.ReadByte(); b != 0x17 || !framed; b = _stream.ReadByte())
            {
                if (b < 0)
                {
                    throw new EndOfStreamException();
                }
                if (framed)
                {
                    reply.Append((char)b);
                }
                framed |= b == 0x02;
            }
            var text = reply.ToString();
            var fields = text.Split(',').Select(f => f.Trim()).ToArray();
            // Example: SERIAL NUMBER, 1234567 splits into two trimmed fields; a reply with no
            // comma gives null.
            return fields.Length < 2 || text.Contains("INVALID") || text.Contains("UNKNOWN") ? null : fields;
        }
    }
}
