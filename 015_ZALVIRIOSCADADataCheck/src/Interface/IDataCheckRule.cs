namespace ZALVIRIO.SCADA.DataCheck.Interface
{
    using Common.Collection;
    using Common.Object;
    using DataCheck.Rules;

    using Newtonsoft.Json;

    /// <summary>
    /// Rules are rebuilt through RuleJsonConverter, so any new rule type has to be known to that
    /// converter.
    /// </summary>
    [JsonConverter(typeof(RuleJsonConverter))]
    public interface IDataCheckRule:IObjCollection
    {
        /// <summary>
        /// 规则类型
        /// </summary>
        [JsonIgnore]
        RuleType RuleType { get; }
        /// <summary>
        /// 规则校验集
        /// </summary>
        ObjectCollection<IDataCheckRule, IRuleItem> ChildRules { get; set; }
        /// <summary>
        /// 校验
        /// </summary>
        /// <param name="value"></param>
        /// <param name="item"></param>
        /// <returns></returns>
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
