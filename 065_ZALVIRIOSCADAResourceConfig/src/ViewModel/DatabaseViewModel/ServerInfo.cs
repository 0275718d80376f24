namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel.DatabaseViewModel
{
    /// <summary>
    /// 服务器地址与端口
    /// </summary>
    public class ServerInfo
    {
        /// <summary>
        /// IP
        /// </summary>
        public string Ip { get; set; }

        /// <summary>
        /// 端口号
        /// </summary>
        public int PortNo { get; set; }
    }
}
