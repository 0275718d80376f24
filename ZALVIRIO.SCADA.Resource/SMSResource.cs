/*
 * Describes the SMS modems (serial ports) that the resource tree holds. SMSResourceGroup owns a
 * collection of SMSResource items and exposes it as a list and as a name check for the
 * configuration UI. Each SMSResource carries its own SerialConfig and TransferConfig. The
 * GetString methods of these two configs turn their settings into the semicolon-separated
 * summaries shown in tables.
 */
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// 短信资源组：发送短信用的短信猫（串口）
    /// </summary>
    public class SMSResourceGroup : BaseResource, IObjCollection
    {
        private ObjectCollection<SMSResourceGroup, SMSResource> _shortMessages;

        public ObjectCollection<SMSResourceGroup, SMSResource> ShortMessages
        {
            // The collection is created on first read and owned by this group; setting null makes
            // the next read create a fresh empty one.
            get => _shortMessages ?? (_shortMessages = new ObjectCollection<SMSResourceGroup, SMSResource>(this));
            set => _shortMessages = value;
        }

        public List<IBaseObject> GetValues()
        {
            // The list is a snapshot, so later changes to ShortMessages do not show up in it.
            return ShortMessages.Cast<IBaseObject>().ToList();
        }

        public bool IsUniqueName(string name, IObjCollection parent)
        {
            // A name counts as unique when looking it up in ShortMessages gives null.
            return ShortMessages[name] == null;
        }
    }

    /// <summary>
    /// 短信资源：串口配置和传输配置
    /// </summary>
    public class SMSResource : BaseResource
    {
        /// <summary>
        /// Each resource gets its own config objects, so a new modem starts at COM1, 9600 baud, 8
        /// data bits, no parity, one stop bit and no handshake.
        /// </summary>
        public SerialConfig SerialConfig { get; set; } = new SerialConfig();

        public TransferConfig TransferConfig { get; set; } = new TransferConfig();
    }

    /// <summary>
    /// 串口配置
    /// </summary>
    public class SerialConfig
    {
        public string ComPort { get; set; } = "COM1";

        public int BaudRate { get; set; } = 9600;

        public Parity Parity { get; set; } = Parity.None;

        public int DataBit { get; set; } = 8;

        public StopBits StopBits { get; set; } = StopBits.One;

        public Handshake Handshake { get; set; } = Handshake.None;

        /// <summary>
        /// 读取间隔
        /// </summary>
        public int ReadInterval { get; set; }

        /// <summary>
        /// 表格中显示的摘要
        /// </summary>
        public string GetString()
        {
            // With the defaults this gives "COM1;9600;None;8;One;None;0".
            return $"{ComPort};{BaudRate};{Parity};{DataBit};{StopBits};{Handshake};{ReadInterval}";
        }
    }

    /// <summary>
    /// 短信编码方式
    /// </summary>
    public enum EncodingWay
    {
        UCS2,
        Bit7,
        Bit8
    }

    /// <summary>
    /// 短信传输配置
    /// </summary>
    public class TransferConfig
    {
        /// <summary>
        /// 启用长短信
        /// </summary>
        public bool EnableLongSMS { get; set; }

        /// <summary>
        /// 分组传输
        /// </summary>
        public bool EnableGroup { get; set; }

        /// <summary>
        /// 重试次数
        /// </summary>
        public int ReapeatTimes { get; set; } = 1;

        /// <summary>
        /// Without a stored value this is UCS2, the enum's first member.
        /// </summary>
        public EncodingWay EncodingWay { get; set; }

        /// <summary>
        /// 等待应答时间(ms)
        /// </summary>
        public int WaitResponse { get; set; } = 10;

        /// <summary>
        /// 每组等待时间(ms)
        /// </summary>
        public int GroupWaitResponse { get; set; } = 10;

        /// <summary>
        /// 每组数据长度
        /// </summary>
        public int GroupDataLength { get; set; }

        /// <summary>
        /// 表格中显示的摘要
        /// </summary>
        public string GetString()
        {
            // The defaults give "UCS2;1;10"; with long SMS and grouping on, a group length of 140
            // and a group wait of 10, it gives "UCS2;1;10;LongSMS;140/10".
            return $"{EncodingWay};{ReapeatTimes};{WaitResponse}" + (EnableLongSMS ? ";LongSMS" : "") + (EnableGroup ? $";{GroupDataLength}/{GroupWaitResponse}" : "");
        }
    }
}
