using System;
using System.IO.Ports;

namespace SCADA.Attr
{
    /// <summary>
    /// The link a driver is used with by default and that link's default settings.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class DefaultCommWayAttribute : Attribute
    {
        public DefaultCommWayAttribute(Type commType)
        {
            CommType = commType;
        }

        /// <summary>
        /// 通讯类型,如 TcpComm、SerialComm
        /// </summary>
        public Type CommType { get; }

        /// <summary>
        /// 默认端口(网络通讯)
        /// </summary>
        public int Port { get; set; }

        public int BaudRate { get; set; } = 9600;

        public int DataBits { get; set; } = 8;

        public Parity Parity { get; set; } = Parity.None;

        public StopBits StopBits { get; set; } = StopBits.One;
    }

    /// <summary>
    /// 设备厂商
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class CompanyAttribute : Attribute
    {
        public CompanyAttribute(string company)
        {
            Company = company;
        }

        public string Company { get; }
    }
}
