/*
 * Declares what the IO module needs beyond a generic tag: a device address, an engineering value,
 * a write status, and separate paths for driver updates and client writes.
 */
using System;
using System.ComponentModel;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.IOCore.Tag
{
    /// <summary>
    /// IO变量：设备采集的变量。客户端给 Value 赋值即向设备写值
    /// </summary>
    public interface IIOTag : ITag, INotifyPropertyChanged, IDisposable
    {
        IOAddress Address { get; set; }

        object EngineerValue { get; set; }

        string LinkTagFullName { get; set; }

        object Owner { get; set; }

        ReadWriteMode ReadWriteMode { get; set; }

        /// <summary>
        /// BaseIOTag sets this to Writing when a client assignment is sent to a running device.
        /// </summary>
        WriteValueStatus WriteValueStatus { get; set; }

        event EventHandler<TagChangedEventArgs> EngineerValueChanged;

        /// <summary>
        /// 驱动采集到的值（不写设备）：换成变量的类型，更新时间戳与质量戳，值变化时发出 ValueChanged
        /// </summary>
        void UpdateValue(object value, ushort qualityStamp);

        /// <summary>
        /// 只改质量戳（如通讯中断），值保持
        /// </summary>
        void UpdateQuality(ushort qualityStamp);
    }
}
