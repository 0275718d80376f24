using System.Text.Json.Serialization;

namespace APIProxy.Abstractions.Models
{
    /// <summary>
    /// 模式
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// 模型
        /// </summary>
        Models = 0,

        /// <summary>
        /// 属性
        /// </summary>
        Properties = 1
    }

    /// <summary>
    /// SearchMode is read and written by name rather than number.
    /// </summary>
    public class SearchTopics
    {
        /// <summary>
        /// 搜索模式
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public SearchMode SearchMode { get; set; }

        /// <summary>
        /// 开始位置
        /// </summary>
        public int StartPosition { get; set; }

        /// <summary>
        /// 最大个数
        /// </summary>
        public int MaxSize { get; set; }

        /// <summary>
        /// 模型ID
        /// </summary>
        public string ModelId { get; set; }
        /// <summary>
        /// 搜索关键字
        /// </summary>
        public string KeyWord { get; set; }
    }
}
