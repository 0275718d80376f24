/*
 * Plain data classes that the gateway's remote methods in GatewayService return or take: the
 * running state, user accounts, time-sync settings, network-card settings and the range of logs to
 * upload. Most of them only carry values between the tool and the gateway. GetGateWayInfo,
 * GetUserInfos, GetNTPInfo and GetNetworkInfo fill them, and SetNTP, SetIp and UpLoadLog read them
 * back.
 */
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Gateway
{
    /// <summary>
    /// 网关运行状态（GetGateWayInfo 的应答）
    /// </summary>
    public class GatewayStateInfo
    {
        public string MachineName { get; set; }

        public string ProjectName { get; set; }

        public string ProjectFullPath { get; set; }

        /// <summary>
        /// GetGateWayInfo sets this to the project's start time, or DateTime.MinValue when no
        /// project is loaded.
        /// </summary>
        public DateTime ServiceStartTime { get; set; }

        /// <summary>
        /// Derived as now minus Environment.TickCount64 milliseconds; for example, a tick count of
        /// 3,600,000 gives one hour before the call.
        /// </summary>
        public DateTime GateWayPowerOnTime { get; set; }

        public bool IsRunning { get; set; }

        public int DeviceCount { get; set; }

        public int IOCount { get; set; }

        public int AlarmCount { get; set; }

        /// <summary>
        /// Counts ITag objects that are not IIOTag, so IO tags are counted only in IOCount.
        /// </summary>
        public int TagCount { get; set; }

        /// <summary>
        /// 冗余状态：0 工作，1 备用，2 切换中，3 未知
        /// </summary>
        public byte ProjectState { get; set; }

        /// <summary>
        /// 版本，以时间数字结尾
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 授权状态：0 无，1 正常，2 过期，3 非法，4 未知
        /// </summary>
        public int AuthorizationStatus { get; set; }

        /// <summary>
        /// GetGateWayInfo fills this with the machine name.
        /// </summary>
        public string SN { get; set; }

        public string OSVersion { get; set; }

        public string FileVersion { get; set; }

        /// <summary>
        /// 0 运行，1 未启动
        /// </summary>
        public int WorkStatus { get; set; }

        public bool IsRddcConnected { get; set; }
    }

    /// <summary>
    /// 网关用户：级别 1 普通，2 管理员；密码以 MD5 保存
    /// </summary>
    public class GatewayUser
    {
        public string Name { get; set; }

        /// <summary>
        /// GetUserInfos leaves this null in the copies it returns.
        /// </summary>
        public string Password { get; set; }

        public int UserLevel { get; set; }

        /// <summary>
        /// The entries are permission names such as "_GatewayService_StopRunner", which Demand
        /// checks.
        /// </summary>
        public List<string> Permissions { get; set; } = new List<string>();
    }

    /// <summary>
    /// 时间同步设置
    /// </summary>
    public class NTPInfo
    {
        public bool EnableNTPServer { get; set; }

        public bool EnableNTPClient { get; set; }

        /// <summary>
        /// GetNTPInfo keeps only the first server on the NTP= line.
        /// </summary>
        public string NTPServerIP { get; set; }
    }

    /// <summary>
    /// 网卡设置
    /// </summary>
    public class NetworkInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string PhysicalAddress { get; set; }

        public string Status { get; set; }

        public string Ipv4 { get; set; }

        /// <summary>
        /// When this is not empty, SetIp uses it in place of Ipv4.
        /// </summary>
        public string EditIpv4 { get; set; }

        /// <summary>
        /// SetIp turns this into a prefix length; an empty value means /24.
        /// </summary>
        public string SubnetMask { get; set; }

        public string GatewayAddresses { get; set; }

        public List<string> Dns { get; set; } = new List<string>();

        public bool DnsAuto { get; set; }

        /// <summary>
        /// True when nmcli prints any non-blank DHCP4 value for the card.
        /// </summary>
        public bool IsDHCP { get; set; }
    }

    /// <summary>
    /// 日志上传范围：Days 为 1、2 天，3 为全部
    /// </summary>
    public class LogInfo
    {
        /// <summary>
        /// A null LogInfo counts as 1 day, and any value of 3 or more takes every log.
        /// </summary>
        public int Days { get; set; }
    }
}
