/*
 * Collects the small shared types of the device layer: configuration bases, enums for channel,
 * device and data states, a status summary for remote queries, and holders for a device's channels
 * and session.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IOCore.Device
{
    /// <summary>
    /// 驱动协议配置基类：各驱动的配置从它派生，随设备保存（带类型名）
    /// </summary>
    public class ProtocolConfig
    {
    }

    /// <summary>
    /// 设备组名："IO" 或 "IO.组1.组2"
    /// </summary>
    public class DeviceGroupName
    {
        public string Name { get; set; }

        public bool isSelected { get; set; }
    }

    /// <summary>
    /// 故障处理配置；RetryInterval 为断线后重连的间隔（秒）
    /// </summary>
    public class FaultConfig
    {
        public int ErrorCounts { get; set; }

        public HandleTypes HandleType { get; set; }

        public int RetryInterval { get; set; }

        public int Duration { get; set; }

        public int CommandRetryCount { get; set; }
    }

    /// <summary>
    /// 故障处理方式
    /// </summary>
    public enum HandleTypes
    {
        Retry,
        Stop
    }

    /// <summary>
    /// 通道状态；Connect 与 Normal 同值
    /// </summary>
    public enum ChannelStatus : byte
    {
        Normal = 0,
        /// <summary>
        /// Connect is an alias of Normal, so the two compare equal, and ToString on the value 0 may
        /// give either name.
        /// </summary>
        Connect = Normal,
        Connecting = 1,
        Disconnect = 2
    }

    /// <summary>
    /// 设备状态
    /// </summary>
    public enum DeviceStatus : byte
    {
        /// <summary>
        /// Stop is 0, so a default DeviceStatus reads as stopped.
        /// </summary>
        Stop = 0,
        Run = 1,
        Fault = 2,
        Disable = 3
    }

    /// <summary>
    /// 变量质量戳（OPC 质量码）
    /// </summary>
    public enum DataQuality : ushort
    {
        Bad = 0,
        NotConnected = 8,
        CommFailure = 24,
        Uncertain = 64,
        /// <summary>
        /// Good is 192 (0xC0) and Bad is 0, so a default DataQuality means Bad.
        /// </summary>
        Good = 192
    }

    /// <summary>
    /// 字符串编码格式
    /// </summary>
    public enum StringFormat
    {
        ASCII,
        Hex,
        Unicode
    }

    /// <summary>
    /// 数据更新方式
    /// </summary>
    public enum UpdateType
    {
        Poll,
        Push
    }

    /// <summary>
    /// 冗余切换方式
    /// </summary>
    public enum RDDCSwitchType
    {
        Channel,
        Device
    }

    /// <summary>
    /// 运行时设备状态概要（远程查询）
    /// </summary>
    public class DeviceStatusInfo
    {
        public string DevicePath { get; set; }

        public string DeviceType { get; set; }

        public bool Enable { get; set; }

        /// <summary>
        /// Device and channel status are carried as raw bytes, matching the byte-based DeviceStatus
        /// and ChannelStatus enums.
        /// </summary>
        public byte DeviceStatus { get; set; }

        public byte ChannelStatus { get; set; }

        public string ChannelInfo { get; set; }

        public string DeviceInfo { get; set; }

        public long TagCount { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// 设备的通道列表（保存为数组）
    /// </summary>
    public class ChannelCollection : List<Channel.Channel>
    {
        public List<Channel.Channel> Values
        {
            // Returns the collection itself, not a copy, so changes made through Values alter the
            // device's channel list.
            get { return this; }
        }
    }

    /// <summary>
    /// 设备运行控制：Session 为当前使用的通道
    /// </summary>
    public class DeviceController
    {
        /// <summary>
        /// Typed as object, so callers must cast it back to the channel in use.
        /// </summary>
        public object Session { get; set; }
    }
}
