/*
 * Talks to a tightening controller over a TCP stream using fixed-layout ASCII messages. Connect
 * opens the stream and then runs two handshakes in order: start communication, then subscribe to
 * results. ReadTags sends a keep-alive and drains incoming messages until the keep-alive echo,
 * acknowledging and decoding each result message it meets on the way. Update splits a result into
 * numbered parameters using Lengths and maps tags onto them through Fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.PF4000
{
    /// <summary>
    /// Atlas Copco PF4000 拧紧控制器，Open Protocol over TCP（默认端口 4545）。报文为 ASCII：4位长度、4位 MID、
    /// 3位版本与其余报文头共20字符，加数据与结尾的 NUL。连接时 MID 0001 开始通讯（应答 0002），MID 0060 订阅
    /// 最新拧紧结果（应答 0005）；每个周期发保活 MID 9999，直到控制器回送 9999 前收到的 MID 0061（版本1）
    /// 结果以 MID 0062 确认，并按变量寄存器（浏览器中的字段名，如 "Torque"）更新变量。扭矩类字段为 Nm
    /// （报文值除以100），时间为 "yyyy-MM-dd HH:mm:ss"，其余为报文中的文本。变量只读
    /// </summary>
    public class PF4000Device : StreamDevice
    {
        /// <summary>
        /// MID 0061 版本1 各参数（编号1-23）的长度
        /// </summary>
        private static readonly int[] Lengths = { 0, 4, 2, 25, 25, 2, 3, 4, 4, 1, 1, 1, 6, 6, 6, 6, 5, 5, 5, 5, 19, 19, 1, 10 };

        /// <summary>
        /// Maps register names to parameter numbers. Two names share parameter 4, and the lookup is
        /// case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, int> Fields = new Dictionary<string, int>
        {
            ["CellID"] = 1, ["ChannelID"] = 2, ["TorqueControllerName"] = 3, ["VINNumber"] = 4, ["IdentifierData"] = 4,
            ["JobID"] = 5, ["ParameterSetNumber"] = 6, ["BatchSize"] = 7, ["BatchCounter"] = 8, ["TighteningStatus"] = 9,
            ["TorqueStatus"] = 10, ["AngleStatus"] = 11, ["TorqueMinLimit"] = 12, ["TorqueMaxLimit"] = 13, ["TorqueFinalTarget"] = 14,
            ["Torque"] = 15, ["AngleMin"] = 16, ["AngleMax"] = 17, ["FinalAngleTarget"] = 18, ["Angle"] = 19, ["TimeStamp"] = 20,
            ["LastChangeParmeterSetTime"] = 21, ["BatchStatus"] = 22, ["TighteningID"] = 23
        };


        /// <summary>
        /// 周期即保活间隔，不超过5秒（控制器15秒无报文即断开）
        /// </summary>
        public override int PollRate
        {
            // Caps the poll interval at 5000 ms because each poll also sends the keep-alive.
            get { return Math.Min(base.PollRate, 5000); }
        }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = 4545 } };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            if (!(channel?.RemoteConfig is NetConfig))
            {
                return false;
            }
            if (!base.Connect(channel))
            {
                return false;
            }
            Send("0001");
            if (Mid(Receive()) != "0002")
            {
                return false;
            }
            Send("0060");
            return Mid(Receive()) == "0005";
        }

        protected override bool ReadTags()
        {
            Send("9999");
            // Messages are handled in arrival order, and MIDs other than 0061 are dropped. The
            // loop blocks on the stream until the 9999 echo arrives.
            for (var message = Receive(); Mid(message) != "9999"; message = Receive())
            {
                if (Mid(message) == "0061")
                {
                    // Each result is acknowledged before its tags are updated.
                    Send("0062");
                    Update(message);
                }
            }
            return true;
        }

        private void Update(string message)
        {
            var values = new string[Lengths.Length];
            // After the 20-character header, the data repeats a two-digit parameter number
            // followed by its value. Each value's length comes from Lengths and is cut short at
            // the end of the message. For example, "15000123" yields parameter 15 = "000123".
            for (int pos = 20; pos + 2 <= message.Length;)
            {
                var id = int.Parse(message.Substring(pos, 2), CultureInfo.InvariantCulture);
                var length = Math.Min(Lengths[id], message.Length - pos - 2);
                values[id] = message.Substring(pos + 2, length);
                pos += 2 + length;
            }
            foreach (var tag in IoTags)
            {
                // A tag with an unknown register, or whose field is absent from this result, is
                // marked Bad.
                if (!Fields.TryGetValue(tag.Address?.Register?.Trim() ?? string.Empty, out int id) || values[id] == null)
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                }
                else if (id >= 12 && id <= 15)
                {
                    // Torque fields 12–15 are sent in hundredths, so "001234" becomes 12.34.
                    tag.UpdateValue(double.Parse(values[id], CultureInfo.InvariantCulture) / 100, (ushort)DataQuality.Good);
                }
                else
                {
                    // For timestamp fields 20–21, the date-time separator at index 10 becomes a
                    // space. Other fields are trimmed of their padding.
                    tag.UpdateValue(id >= 20 && id <= 21 ? values[id].Remove(10, 1).Insert(10, " ") : values[id].Trim(), (ushort)DataQuality.Good);
                }
            }
        }

        private static string Mid(string message)
        {
            // The MID is characters 4–7, right after the 4-digit length.
            return message.Substring(4, 4);
        }

        /// <summary>
        /// 发一条版本1、无数据的报文
        /// </summary>
        private void Send(string mid)
        {
            // The length is fixed at 0020 because the message is just the 20-character header: 4
            // length, 4 MID, 3 revision and 9 spaces. The NUL is not counted.
            Stream.Write(Encoding.ASCII.GetBytes("0020" + mid + "001" + new string(' ', 9) + "\0"));
        }

        /// <summary>
        /// 收一条报文（不含结尾的 NUL）
        /// </summary>
        private string Receive()
        {
            var length = Encoding.ASCII.GetString(ReadExactly(4));
            // The length field counts itself, so only length − 4 more characters are read; "0020"
            // reads 16.
            var message = length + Encoding.ASCII.GetString(ReadExactly(int.Parse(length, CultureInfo.InvariantCulture) - 4));
            // Consumes the trailing NUL so that the next Receive starts at a length field.
            ReadExactly(1);
            return message;
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            Stream.ReadExactly(buffer, 0, count);
            return buffer;
        }
    }
}
