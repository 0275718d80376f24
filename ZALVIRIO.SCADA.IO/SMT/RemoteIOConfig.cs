namespace ZALVIRIO.SCADA.IO.SMT
{
    /// <summary>
    /// 远程IO：按IO通道控制设备开停机
    /// </summary>
    public class RemoteIOConfig
    {
        public string IpAddress { get; set; }

        /// <summary>
        /// IO通道（0~7）
        /// </summary>
        public int IOChannel { get; set; }

        /// <summary>
        /// false：0开机1停机；true：1开机0停机
        /// </summary>
        public bool IsReverse { get; set; }

        public bool IsEnable { get; set; }
    }
}
