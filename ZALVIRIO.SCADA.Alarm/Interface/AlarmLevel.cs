namespace ZALVIRIO.SCADA.Alarm.Interface
{
    /// <summary>
    /// 报警级别，由轻到重
    /// </summary>
    public enum AlarmLevel
    {
        Tips,
        Caution,
        Concern,
        Serious,
        Fatal
    }

    /// <summary>
    /// 报警状态
    /// </summary>
    public enum AlarmStatus
    {
        Triggered,
        /// <summary>
        /// 规则不再满足而恢复
        /// </summary>
        AlarmRevocery,
        /// <summary>
        /// 模块停止时仍未恢复，恢复与否未知
        /// </summary>
        AlarmRevoceryUnknow,
        /// <summary>
        /// 已确认，尚未恢复
        /// </summary>
        Acked
    }
}
