/*
 * Describes one program: a Python script with an enable flag, its execution strategy, its
 * parameter-check and completion expressions, and a retry rule. The concrete class creates a
 * default strategy and a default retry rule, so neither is null after construction.
 */
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Program
{
    /// <summary>
    /// 程序：Python 脚本及其执行策略、参数校验、完成规则与重试规则
    /// </summary>
    public interface IProgramItem : IBaseObject
    {
        bool Enable { get; set; }

        string ScriptContent { get; set; }

        IScriptStrategy ScriptStrategy { get; set; }

        /// <summary>
        /// 参数校验表达式：不成立时本次不执行
        /// </summary>
        string ParaCheckExpress { get; set; }

        /// <summary>
        /// 完成规则表达式：执行后不成立即为执行失败
        /// </summary>
        string AccomplishExpress { get; set; }

        IRetry Retry { get; set; }
    }

    public class ProgramItem : BaseObject, IProgramItem
    {
        public bool Enable { get; set; }

        public string ScriptContent { get; set; }

        /// <summary>
        /// With the ScriptStrategy defaults, a new program runs once on a thread of its own,
        /// because its thread number is -1.
        /// </summary>
        public IScriptStrategy ScriptStrategy { get; set; } = new ScriptStrategy();

        public string ParaCheckExpress { get; set; }

        public string AccomplishExpress { get; set; }

        public IRetry Retry { get; set; } = new RetryStrategy();
    }
}
