/*
 * Polls a power meter with one text query per cycle. ReadTags keeps the tags whose register is in
 * the subclass's Items table and marks the rest Bad. It asks for each distinct item once and reads
 * the one-line reply through _reader, which Connect wraps around the stream and Disconnect drops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.PW
{
    /// <summary>
    /// 日置 PW333x 功率计：经网络（命令端口，默认3300）或串口每周期发送 ":MEASure? 项目,项目"（CR+LF 结尾），
    /// 应答 "项目 值;项目 值"（关闭头时只有值）按询问顺序分给变量。变量寄存器为变量浏览器中的名称，由 Items 对应到测量项目，
    /// 其他寄存器的变量为 Bad；积分时间 TIME 的应答为 "时,分,秒"。测量值只读
    /// </summary>
    public abstract class PW333xDevice : StreamDevice
    {
        private StreamReader _reader;

        /// <summary>
        /// 寄存器名 -> 测量项目
        /// </summary>
        protected abstract Dictionary<string, string> Items { get; }

        public override IOCore.Channel.Channel CreateDefalutChannel()
        {
            return new NetChannel { Name = "Channel1", RemoteConfig = new NetConfig { Ip = "127.0.0.1", Port = 3300 } };
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            if (!base.Connect(channel))
            {
                return false;
            }
            _reader = new StreamReader(Stream, Encoding.ASCII);
            return true;
        }

        protected override void Disconnect()
        {
            base.Disconnect();
            _reader = null;
        }

        protected override bool ReadTags()
        {
            var tags = IoTags.Where(t => t.Address?.Register != null && Items.ContainsKey(t.Address.Register)).ToList();
            foreach (var tag in IoTags.Except(tags))
            {
                tag.UpdateQuality((ushort)DataQuality.Bad);
            }
            // Distinct makes tags that share an item ask for it only once; the order of this list
            // fixes the order of the reply.
            var items = tags.Select(t => Items[t.Address.Register]).Distinct().ToList();
            if (items.Count == 0)
            {
                return true;
            }
            var query = Encoding.ASCII.GetBytes(":MEASure? " + string.Join(",", items) + "\r\n");
            Stream.Write(query, 0, query.Length);
            // Takes the last space-separated word of each field, so both "U 100.0" and "100.0"
            // give "100.0". TIME's "h,m,s" stays whole because only ';' splits fields.
            var values = _reader.ReadLine().Split(';').Select(v => v.Trim().Split(' ').Last()).ToList();
            // A count mismatch fails the whole cycle without updating any tag.
            if (values.Count != items.Count)
            {
                return false;
            }
            foreach (var tag in tags)
            {
                // Tags that share an item all receive the same value text.
                tag.UpdateValue(values[items.IndexOf(Items[tag.Address.Register])], (ushort)DataQuality.Good);
            }
            return true;
        }
    }
}
