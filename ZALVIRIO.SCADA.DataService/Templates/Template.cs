/*
 * Pairs a topic format with a message format, for topic items that name this template in
 * TemplateName.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.DataService.Templates
{
    /// <summary>
    /// 模板：主题格式与消息格式
    /// </summary>
    public class Template : BaseObject
    {
        /// <summary>
        /// Starts with an empty format, which TopicPublisher skips in favour of the item's full
        /// name.
        /// </summary>
        public IFormat TopicTemplate { get; set; } = new CustomFormat { Format = string.Empty };

        public IFormat MessageTemplate { get; set; }

        /// <summary>
        /// Templates are referred to as "link.Templates.name".
        /// </summary>
        [JsonIgnore]
        public override string FullName
        {
            get { return Parent == null ? Name : Parent.FullName + ".Templates." + Name; }
        }
    }
}
