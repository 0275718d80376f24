/*
 * Runtime redundancy types: node state, switch mode, session flag and monitor data. ServiceManager
 * sets RddcSession.Running from each heartbeat result. It stamps HeartBeat and the host names in
 * RDDCMonitor both when it sends a heartbeat and when it answers one. ServicesMonitor keeps totals
 * plus per-service counts and times in concurrent dictionaries, which several threads can update.
 */
using System;
using System.Collections.Concurrent;

namespace ZALVIRIO.SCADA.RDDC.Model
{
    /// <summary>
    /// 冗余状态
    /// </summary>
    public enum RDDCState
    {
        Stopped,
        Primary,
        Backup
    }

    /// <summary>
    /// 切换方式：Force 为手动强制切换
    /// </summary>
    public enum SwitchState
    {
        Auto,
        Force
    }

    /// <summary>
    /// 与对端的冗余会话
    /// </summary>
    public class RddcSession
    {
        /// <summary>
        /// True while the peer answers heartbeats; false after a failed heartbeat or after Stop.
        /// </summary>
        public bool Running { get; set; }
    }

    /// <summary>
    /// 冗余监视数据：心跳与服务请求、应答的最近时间，主机名
    /// </summary>
    public class RDDCMonitor
    {
        /// <summary>
        /// Holds a host name, not a flag. GetContainer fills it with the local or the remote host
        /// name, depending on DefaultPrimary.
        /// </summary>
        public string DefaultPrimary { get; set; }

        public DateTime HeartBeat { get; set; }

        public DateTime ServiceRequest { get; set; }

        public DateTime SubscribeRequest { get; set; }

        public DateTime ServiceResponse { get; set; }

        public DateTime SubscribeResponse { get; set; }

        public string LocalHostName { get; set; }

        public string RemoteHostName { get; set; }

        /// <summary>
        /// 服务同步统计；没有同步时为 null
        /// </summary>
        public ServicesMonitor ServicesMonitor { get; set; }
    }

    /// <summary>
    /// 服务同步统计：合计与按服务名的对象数和耗时
    /// </summary>
    public class ServicesMonitor
    {
        public long SerializeOrDeserializeObjectsTime { get; set; }

        public long SerializeOrDeserializeServicesTime { get; set; }

        public int ObjectsCount { get; set; }

        public long ServicesTime { get; set; }

        public ConcurrentDictionary<string, long?> SerializeOrDeserializeObjectsTimeDic { get; } = new ConcurrentDictionary<string, long?>();

        public ConcurrentDictionary<string, long?> SerializeOrDeserializeServicesTimeDic { get; } = new ConcurrentDictionary<string, long?>();

        public ConcurrentDictionary<string, int?> ObjectsCountDic { get; } = new ConcurrentDictionary<string, int?>();

        public ConcurrentDictionary<string, long?> ServicesTimeDic { get; } = new ConcurrentDictionary<string, long?>();
    }
}
