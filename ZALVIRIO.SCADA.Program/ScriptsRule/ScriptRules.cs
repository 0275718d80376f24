/*
 * Models a program's start and stop conditions: none, a Python expression judged by a condition
 * type, or a list of event items by full name. Each rule reports its mode through a read-only
 * ScriptMode marked JsonIgnore, so the mode comes from the class alone and is never stored.
 * EventSender hands the triggering event item and its data to a script.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Event;

namespace ZALVIRIO.SCADA.Program.ScriptsRule
{
    /// <summary>
    /// 条件模式：无条件、表达式、事件
    /// </summary>
    public enum ScriptConditionMode
    {
        None,
        Expression,
        Event
    }

    /// <summary>
    /// 表达式条件类型：保持为真、保持为假、值改变
    /// </summary>
    public enum ExpressionConditionType
    {
        Positive,
        Reverse,
        Chanage
    }

    /// <summary>
    /// 开始/停止条件
    /// </summary>
    public interface IScriptRule
    {
        ScriptConditionMode ScriptMode { get; }
    }

    /// <summary>
    /// 无条件
    /// </summary>
    public class NoneScriptRule : IScriptRule
    {
        [JsonIgnore]
        public ScriptConditionMode ScriptMode
        {
            get { return ScriptConditionMode.None; }
        }
    }

    /// <summary>
    /// 表达式条件：Python 表达式的真假按条件类型判定
    /// </summary>
    public class ExpressionScriptRule : IScriptRule
    {
        [JsonIgnore]
        public ScriptConditionMode ScriptMode
        {
            get { return ScriptConditionMode.Expression; }
        }

        public string Expression { get; set; }

        public ExpressionConditionType ConditionType { get; set; }
    }

    /// <summary>
    /// 事件条件：所列事件条目（全名）之一发生
    /// </summary>
    public class EventScriptRule : IScriptRule
    {
        [JsonIgnore]
        public ScriptConditionMode ScriptMode
        {
            get { return ScriptConditionMode.Event; }
        }

        /// <summary>
        /// Starts empty rather than null, so a new rule lists no events.
        /// </summary>
        public List<string> Events { get; set; } = new List<string>();
    }

    /// <summary>
    /// 脚本中的 EventSender：触发程序的事件条目及其事件数据
    /// </summary>
    public class EventSender
    {
        /// <summary>
        /// Both values are stored as given, without checks.
        /// </summary>
        public EventSender(EventItem eventItem, EventArg eventArg)
        {
            EventItem = eventItem;
            EventArg = eventArg;
        }

        public EventItem EventItem { get; }

        public EventArg EventArg { get; }
    }
}
