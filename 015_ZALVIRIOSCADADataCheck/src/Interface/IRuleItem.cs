namespace ZALVIRIO.SCADA.DataCheck.Interface
{
    using Common.Object;

    using DataCheck.Rules.RuleItems;

    using Newtonsoft.Json;

    /// <summary>
    /// Items are rebuilt from their ClassType string through RuleItemJsonConverter.
    /// </summary>
    [JsonConverter(typeof(RuleItemJsonConverter))]
    public interface IRuleItem : IBaseObject
    {
        /// <summary>
        /// 使能主项
        /// </summary>
        bool Enable { get; set; }

        bool IsSysRule { get; set; }
        /// <summary>
        /// 限值
        /// </summary>
        object LimitValue { get; set; }
        /// <summary>
        /// 报警内容
        /// </summary>
        string AlarmContent { get; set; }
        /// <summary>
        /// 校验
        /// </summary>
        bool Check(object value, DataCheckItem item);
        /// <summary>
        /// 开始
        /// </summary>
        void Start();
        /// <summary>
        /// 关闭
        /// </summary>
        void Stop();
    }
}
