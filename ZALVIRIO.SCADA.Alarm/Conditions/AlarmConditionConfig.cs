using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Alarm.Conditions
{
    /// <summary>
    /// ConditionExpr is the editor's name of AlarmExpression.
    /// </summary>
    public enum ConditionType
    {
        None = 0,
        AlarmExpression = 1,
        ConditionExpr = AlarmExpression,
        AlarmStartStopCondition = 2
    }

    /// <summary>
    /// When an expression enables the alarm: True/False while it is, Change when it changes;
    /// KeepToTrue/KeepToFalse while it stays so.
    /// </summary>
    public enum ExpressionCondition
    {
        True,
        False,
        Change,
        KeepToTrue,
        KeepToFalse
    }

    /// <summary>
    /// 报警条件配置; rebuilt from its ClassType when read.
    /// </summary>
    [JsonConverter(typeof(AlarmConditionJsonConverter))]
    public abstract class BaseAlarmConditionConfig : BaseObject
    {
        public virtual ConditionType ConditionType { get; set; }
    }

    /// <summary>
    /// 无条件: the rules are checked on every value.
    /// </summary>
    public class AlarmNoneConditionConfig : BaseAlarmConditionConfig
    {
        public override ConditionType ConditionType { get; set; } = ConditionType.None;
    }

    /// <summary>
    /// 条件表达式
    /// </summary>
    public class AlarmExpressionConditionConfig : BaseAlarmConditionConfig
    {
        public override ConditionType ConditionType { get; set; } = ConditionType.AlarmExpression;

        public string Expression { get; set; }

        /// <summary>
        /// 表达式不成立时恢复报警
        /// </summary>
        public bool IsRecoveryAlarm { get; set; }

        public ExpressionCondition AlarmCondition { get; set; } = ExpressionCondition.KeepToTrue;
    }

    /// <summary>
    /// 表达式触发: one expression starts the alarm check, another ends it.
    /// </summary>
    public class AlarmStartStopConditionConfig : BaseAlarmConditionConfig
    {
        public override ConditionType ConditionType { get; set; } = ConditionType.AlarmStartStopCondition;

        public string StartExpression { get; set; }

        public string StopExpression { get; set; }

        public ExpressionCondition StartAlarmCondition { get; set; } = ExpressionCondition.Change;

        public ExpressionCondition StopAlarmCondition { get; set; } = ExpressionCondition.Change;
    }

    /// <summary>
    /// Creates the config class that ClassType names, else the one its ConditionType stands for.
    /// </summary>
    public class AlarmConditionJsonConverter : BaseJsonConverter<BaseAlarmConditionConfig>
    {
        public override BaseAlarmConditionConfig CreateObject(JObject jObject, Type objectType)
        {
            switch (jObject.GetValue("ClassType")?.ToString())
            {
                case nameof(AlarmExpressionConditionConfig):
                    return new AlarmExpressionConditionConfig();
                case nameof(AlarmStartStopConditionConfig):
                    return new AlarmStartStopConditionConfig();
                case nameof(AlarmNoneConditionConfig):
                    return new AlarmNoneConditionConfig();
            }
            var conditionType = jObject.GetValue("ConditionType")?.ToObject<ConditionType>() ?? ConditionType.None;
            return conditionType == ConditionType.AlarmExpression ? new AlarmExpressionConditionConfig()
                : conditionType == ConditionType.AlarmStartStopCondition ? new AlarmStartStopConditionConfig() : new AlarmNoneConditionConfig();
        }
    }
}
