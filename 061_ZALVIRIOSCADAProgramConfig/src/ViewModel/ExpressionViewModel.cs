/*
 * Edits one expression-based script rule. The constructor stores the rule as Model and calls
 * LoadModel, which copies the expression, script mode and condition type into properties and turns
 * the condition type into the three flags KeepToFalse, KeepToTrue and ValueChange. SaveModel
 * writes the expression back and rebuilds the condition type from those flags. Expression and the
 * three flags raise PropertyChanged only when their value actually changes.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Program;
using ZALVIRIO.SCADA.Program.ScriptsRule;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ProgramConfig.ViewModel
{
    public class ExpressionViewModel : BaseViewModel
    {
        private string _expression;
        private bool _keepToTrue;
        private bool _keepToFalse;
        private bool _valueChange;



        /// <summary>
        /// 构造方法
        /// </summary>
        public ExpressionViewModel(ExpressionScriptRule expressionScriptRule)
        {
            // A null rule skips both the Model assignment and LoadModel, so every property keeps
            // its default, and LoadModel and SaveModel return early unless Model holds an
            // ExpressionScriptRule.
            if (expressionScriptRule == null)
            {
                return;
            }
            Model = expressionScriptRule;
            LoadModel();
        }

        /// <summary>
        /// 条件表达式
        /// </summary>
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

        /// <summary>
        /// 脚本模式
        /// </summary>
        public ScriptConditionMode ScriptMode { get; set; }

        /// <summary>
        /// Loaded from the rule but held only here; SaveModel derives the saved condition type from
        /// the flags, not from this property.
        /// </summary>
        public ExpressionConditionType ConditionType { get; set; }

        /// <summary>
        /// Sealed because the constructor calls it, so no subclass can change what runs during
        /// construction.
        /// </summary>
        public override sealed void LoadModel()
        {
            ExpressionScriptRule startScriptRule = Model as ExpressionScriptRule;
            if (startScriptRule == null)
            {
                return;
            }
            ScriptMode = startScriptRule.ScriptMode;
            Expression = startScriptRule.Expression;
            ConditionType = startScriptRule.ConditionType;
            // Each flag is true only for its own condition type. After a load at most one flag is
            // set, and a condition type outside these three leaves all three false.
            KeepToFalse = ConditionType == ExpressionConditionType.Reverse ? true : false;
            KeepToTrue = ConditionType == ExpressionConditionType.Positive ? true : false;
            ValueChange = ConditionType == ExpressionConditionType.Chanage ? true : false;
        }

        public override void SaveModel()
        {
            ExpressionScriptRule expressionScriptRule = Model as ExpressionScriptRule;
            if (expressionScriptRule == null)
            {
                return;
            }
            expressionScriptRule.Expression = Expression;
            // The order of checks sets precedence when several flags are true. KeepToFalse beats
            // KeepToTrue, and anything else falls through to Chanage, whether or not ValueChange
            // is set. For example, KeepToTrue and ValueChange both true saves Positive, and all
            // three false saves Chanage.
            if (KeepToFalse)
            {
                expressionScriptRule.ConditionType = ExpressionConditionType.Reverse;
            }
            else if (KeepToTrue)
            {
                expressionScriptRule.ConditionType = ExpressionConditionType.Positive;
            }
            else
            {
                expressionScriptRule.ConditionType = ExpressionConditionType.Chanage;
            }
        }


        /// <summary>
        /// 保持为真
        /// </summary>
        public bool KeepToTrue
        {
            get { return _keepToTrue; }
            set
            {
                if (_keepToTrue != value)
                {
                    _keepToTrue = value;
                    OnPropertyChanged("KeepToTrue");
                }
            }
        }

        /// <summary>
        /// 保持为假
        /// </summary>
        public bool KeepToFalse
        {
            get { return _keepToFalse; }
            set
            {
                if (_keepToFalse != value)
                {
                    _keepToFalse = value;
                    OnPropertyChanged("KeepToFalse");
                }
            }
        }

        /// <summary>
        /// 值改变
        /// </summary>
        public bool ValueChange
        {
            get { return _valueChange; }
            set
            {
                if (_valueChange != value)
                {
                    _valueChange = value;
                    OnPropertyChanged("ValueChange");
                }
            }
        }

    }
}
