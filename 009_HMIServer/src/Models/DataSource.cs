using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace HMIServer.Models
{
    /// <summary>
    /// Stored data source. Type is serialized by enum name. PublishNode has no counterpart in
    /// DataSourceDto or DataSourceWriteDto.
    /// </summary>
    public class DataSource
    {
        /// <summary>
        /// 名称
        /// </summary>
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// 默认
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// 连接类型
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ConnectType Type { get; set; }

        /// <summary>
        /// url
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 脚本
        /// </summary>
        public string ScriptFile { get; set; }
       
        public string PublishNode { get; set; }
        /// <summary>
        /// API选择器
        /// </summary>
        public List<Models.DataSources.APISelector> APISelectors { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
    }
}
