/*
 * Edits an alarm-expression condition. The constructor binds a BaseAlarmConditionConfig, LoadModel
 * copies its expression, recovery flag and condition into bindable properties, and SaveModel
 * writes them back into the same config. KeepToTrue and KeepToFalse are a pair of mutually
 * exclusive flags that together represent the single AlarmCondition value.
 */
using System.ComponentModel;
using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.UICommon;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    [ReferenceAttribute]
    public class AlarmExpressionConfigViewModel : BaseAlarmConditionConfigViewModel
    {
        private string _expression;
        private bool _isReRecoveryAlarm;
        private bool _keepToTrue;
        private bool _keepToFalse;

        public override ConditionType ConditionType { get; set; } = ConditionType.AlarmExpression;


        public AlarmExpressionConfigViewModel(BaseAlarmConditionConfig baseAlarmConditionConfig)
        {
            // With a null config, the constructor leaves Model unset and skips LoadModel, so every
            // property keeps its default.
            if (baseAlarmConditionConfig == null)
            {
                return;
            }

            // A config of any other subtype gives a null Model, and LoadModel then returns without
            // changing anything.
            var model = baseAlarmConditionConfig as AlarmExpressionConditionConfig;
            Model = model;
            LoadModel();
        }

        [ZALVIRIO.SCADA.Common.Reference.Reference("表达式", true)]
        public string Expression
        {
            get { return _expression; }
            set
            {
                if (_expression != value)
                {
                    _expression = value;
                    OnPropertyChanged("Expression");
                }
            }
        }

        public ExpressionCondition AlarmCondition { get; set; }

        public sealed override void LoadModel()
        {
            if (!(Model is AlarmExpressionConditionConfig model))
            {
                return;
            }

            ConditionType = model.ConditionType;
            Expression = model.Expression;
            IsRecoveryAlarm = model.IsRecoveryAlarm;
            AlarmCondition = model.AlarmCondition;
            // An AlarmCondition of KeepToTrue sets KeepToFalse. SaveModel uses the same pairing in
            // reverse, so loading and then saving keeps the stored condition unchanged.
            KeepToFalse = AlarmCondition == ExpressionCondition.KeepToTrue;
            KeepToTrue = !KeepToFalse;
        }

        public override void SaveModel()
        {
            if (Model is AlarmExpressionConditionConfig model)
            {
                model.ConditionType = ConditionType.AlarmExpression;
                model.Expression = Expression;
                model.IsRecoveryAlarm = IsRecoveryAlarm;
                model.AlarmCondition = KeepToFalse ? ExpressionCondition.KeepToTrue : ExpressionCondition.KeepToFalse;
            }
        }

        [DisplayName("表达式不成立是否恢复")]
        public bool IsRecoveryAlarm
        {
            get => _isReRecoveryAlarm;
            set
            {
                if (_isReRecoveryAlarm != value)
                {
                    _isReRecoveryAlarm = value; 
                    OnPropertyChanged("IsRecoveryAlarm");
                }
            }
        }

        public bool KeepToTrue
        {
            get => _keepToTrue;
            set
            {
                // The inequality check ends the mutual updates. For example, setting KeepToTrue
                // from false to true sets KeepToFalse to false; that setter then sets KeepToTrue
                // to true, which already matches, so the chain stops. KeepToFalse's change event
                // fires before KeepToTrue's.
                if (_keepToTrue != value)
                {
                    _keepToTrue = value; 
                    KeepToFalse = !_keepToTrue;
                    OnPropertyChanged("KeepToTrue");
                }
            }
        }

        public bool KeepToFalse
        {
            get => _keepToFalse;
            set
            {
                // Mirrors KeepToTrue's setter. After either flag changes, the two hold opposite
                // values.
                if (_keepToFalse != value)
                {
                    _keepToFalse = value;
                    KeepToTrue = !_keepToFalse;
                    OnPropertyChanged("KeepToFalse");
                }
            }
        }
    }
}
