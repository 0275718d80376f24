/*
 * Holds the EAP module settings that EapServer reads from and writes to a JSON repository. Enabled
 * gates Start, and SourceName and AgvSourceName name project objects. The database fields fill the
 * DbConfig built in Init and Start, and DBUrl is replaced on every Load by the project's
 * Runtime/Eap.db path.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.EAP.Interface;

namespace ZALVIRIO.SCADA.EAP
{
    public class EapConfig
    {
        /// <summary>
        /// Eap启动使能
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool Enabled { get; set; }

        /// <summary>
        /// MES资源名称
        /// </summary>
        public string SourceName { get; set; } //mes资源名称
        /// <summary>
        /// AGVMES资源名称
        /// </summary>
        public string AgvSourceName { get; set; } //mes资源名称

        /// <summary>
        /// Eap-Server and Eap-Client
        /// </summary>
        public AppType AppType { get; set; } //app类型

        public bool IsServer { get; set; }

        /// <summary>
        /// SqlLite默认路径
        /// </summary>
        public string DBUrl { get; set; }

        public string DbName { get; set; }
        public string Username { get; set; }
        public string Psw { get; set; }

        public string ServerIp { get; set; }
        public int ServerPort { get; set; }
        public string AgvServerUrl { get; set; }
    }
}
