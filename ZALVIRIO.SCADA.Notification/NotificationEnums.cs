namespace ZALVIRIO.SCADA.Notification
{
    /// <summary>
    /// 通知类型
    /// </summary>
    public enum NotificationType
    {
        Email,
        SMS,
        Voice,
        /// <summary>
        /// 存储
        /// </summary>
        Record
    }

    /// <summary>
    /// 邮件发送模式
    /// </summary>
    public enum SendOption
    {
        /// <summary>
        /// 间隔 Interval 分钟发送
        /// </summary>
        Interval,
        /// <summary>
        /// 积累 Total 条发送
        /// </summary>
        Count
    }

    /// <summary>
    /// 语音模式
    /// </summary>
    public enum VoiceType
    {
        /// <summary>
        /// 播放声音文件
        /// </summary>
        File,
        /// <summary>
        /// 语音播报发送内容
        /// </summary>
        Speech
    }
}
