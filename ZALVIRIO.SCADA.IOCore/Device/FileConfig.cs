namespace ZALVIRIO.SCADA.IOCore.Device
{
    /// <summary>
    /// 文件位置及访问账号（本地路径或文件服务器地址）
    /// </summary>
    public class FileConfig
    {
        public string LogLocation { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
