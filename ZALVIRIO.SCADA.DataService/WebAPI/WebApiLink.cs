namespace ZALVIRIO.SCADA.DataService.WebAPI
{
    /// <summary>
    /// 数据格式
    /// </summary>
    public enum DataFormatter
    {
        Json,
        Xml
    }

    /// <summary>
    /// WebAPI 链路：每个数据服务都有一个，不能删除（本版本无 WebAPI 运行时）
    /// </summary>
    public class WebApiLink : DataLink
    {
        public WebApiLink()
        {
            Name = "WebAPI";
            LinkConfig = new WebApiConfig();
        }
    }

    public class WebApiConfig : BaseLinkConfig
    {
        public override string DevType
        {
            get { return "ZALVIRIO.SCADA.DataServiceConfig.View.WebApiView,ZALVIRIO.SCADA.DataServiceConfig.dll"; }
        }

        public string Ip { get; set; } = "127.0.0.1";

        /// <summary>
        /// 端口：默认 7666，可选 7777～7888
        /// </summary>
        public int Port { get; set; } = 7666;

        /// <summary>
        /// DataFormatter 的名称
        /// </summary>
        public string Formatter { get; set; } = nameof(DataFormatter.Json);
    }
}
