/*
 * Edits one IScriptStrategy: how many times a script runs, how often, under which execute type,
 * and with which start and stop rules. LoadModel copies the strategy's values and builds short
 * display texts for the start and stop conditions. SaveModel copies count, name, interval, rules
 * and type back and logs any exception. ExecuteTypeString and ExecuteType are linked. Setting the
 * text sets the enum, and setting the enum recomputes which fields are read-only and whether the
 * run can be stopped. The rule objects are passed through by reference.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.Program.ScriptsRule;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Program;

namespace ZALVIRIO.SCADA.ProgramConfig.ViewModel
{
    public class ScriptStrategyViewModel : BaseViewModel
    {
        private int _executeCount;
        private int _executeInterval;
        private IScriptRule _startScriptRule;
        private IScriptRule _stopScriptRule;
        private string _stopString;
        private string _startString;
        /// <summary>
        /// Holds the display text, cut to 20 characters plus "...", while StartString keeps the
        /// full text.
        /// </summary>
        private string _startStrategyString;
        private string _stopStrategyString;
        private string _executeTypeString;
        private ExecuteType _executeType;
        private bool _executeCountReadOnly;
        private bool _executeIntervalReadOnly;
        private bool _canStopExecute;


        /// <summary>
        /// 执行次数
        /// </summary>
        [IsReadOnlyAttribute("ExecuteCountReadOnly")]
        [DisplayName("执行次数")]
        [Range(0, int.MaxValue)]
        public int ExecuteCount
        {
            get { return _executeCount; }
            set
            {
                if (_executeCount != value)
                {
                    // Values of 0 or less are dropped without notice. Although the Range attribute
                    // allows 0, setting 0 keeps the previous count. The property raises no
                    // PropertyChanged.
                    if (value <= 0)
                    {
                        return;
                    }
                    _executeCount = value;
                }
            }
        }

        /// <summary>
        /// 执行间隔
        /// </summary>
        [IsReadOnlyAttribute("ExecuteIntervalReadOnly")]
        [DisplayName("执行间隔(ms)")]
        [Range(50, int.MaxValue)]
        public int ExecuteInterval
        {
            get { return _executeInterval; }
            set
            {
                if (_executeInterval != value)
                {
                    // The setter rejects only values of 0 or less. Values from 1 to 49 are stored
                    // even though the Range attribute declares 50 as the minimum. No
                    // PropertyChanged is raised.
                    if (value <= 0)
                    {
                        return;
                    }
                    _executeInterval = value;
                }
            }
        }

        /// <summary>
        /// 开始条件
        /// </summary>
        public IScriptRule StartScriptRule
        {
            get { return _startScriptRule; }
            set
            {
                // Compares references and sets IsModify instead of raising PropertyChanged.
                // Because of this, LoadModel marks the view model modified whenever it assigns a
                // non-null rule.
                if (_startScriptRule != value)
                {
                    _startScriptRule = value;
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// 停止条件
        /// </summary>
        public IScriptRule StopScriptRule
        {
            get { return _stopScriptRule; }
            set
            {
                if (_stopScriptRule != value)
                {
                    _stopScriptRule = value;
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// 开始条件描述
        /// </summary>
        public string StartString
        {
            get { return _startString; }
            set
            {
                if (_startString != value)
                {
                    _startString = value;
                    OnPropertyChanged("StartString");
                }
            }
        }

        /// <summary>
        /// 结束条件描述
        /// </summary>
        public string StopString
        {
            get { return _stopString; }
            set
            {
                if (_stopString != value)
                {
                    _stopString = value;
                    OnPropertyChanged("StopString");
                }
            }
        }

        /// <summary>
        /// 开始策略
        /// </summary>
        public string StartStrategyString
        {
            // Requires StartScriptRule to be set. When the rule's mode is None, the getter
            // overwrites the stored text with a fixed label and returns that label.
            get { return _startStrategyString = StartScriptRule.ScriptMode == ScriptConditionMode.None ? "无条件" : _startStrategyString; }
            set
            {
                if (_startStrategyString != value)
                {
                    StartString = value;
                    // For example, a 25-character expression is stored as its first 20 characters
                    // plus "...", and StartString keeps all 25. A null value passing the change
                    // check would throw on Length.
                    if (value.Length > 20)
                    {
                        _startStrategyString = value.Substring(0, 20) + "...";
                    }
                    else
                    {
                        _startStrategyString = value;
                    }
                    OnPropertyChanged("StartStrategyString");
                }
            }
        }

        /// <summary>
        /// 停止策略
        /// </summary>
        public string StopStrategyString
        {
            // Requires StopScriptRule to be set. When the rule's mode is None, the getter stores
            // and returns a fixed label in place of the text.
            get { return _stopStrategyString = StopScriptRule.ScriptMode == ScriptConditionMode.None ? "无条件" : _stopStrategyString; }
            set
            {
                if (_stopStrategyString != value)
                {
                    StopString = value;
                    if (value.Length > 20)
                    {
                        _stopStrategyString = value.Substring(0, 20) + "...";
                    }
                    else
                    {
                        _stopStrategyString = value;
                    }
                    OnPropertyChanged("StopStrategyString");
                }
            }
        }

        /// <summary>
        /// 执行模式
        /// </summary>
        [DisplayName("执行模式")]
        [Required]
        [LimitativeAttribute]
        public string ExecuteTypeString
        {
            get { return _executeTypeString; }
            set
            {
                if (_executeTypeString != value)
                {
                    _executeTypeString = value;
                    // Only the first two labels of ExecuteTypeList map to Once and Recycle. Any
                    // other text, including an empty string, maps to Until.
                    if (_executeTypeString == "一次")
                    {
                        ExecuteType = ExecuteType.Once;
                    }
                    else if (_executeTypeString == "多次")
                    {
                        ExecuteType = ExecuteType.Recycle;
                    }
                    else
                    {
                        ExecuteType = ExecuteType.Until;
                    }
                    OnPropertyChanged("ExecuteTypeString");
                }
            }
        }

        /// <summary>
        /// 执行类型
        /// </summary>
        public ExecuteType ExecuteType
        {
            get { return _executeType; }
            set
            {
                if (_executeType != value)
                {
                    _executeType = value;
                    // Once makes both count and interval read-only, Until makes only count
                    // read-only and enables stopping, and Recycle leaves everything editable. When
                    // the loaded type equals the enum's default value, this block never runs, and
                    // all three flags stay false.
                    ExecuteCountReadOnly = _executeType == ExecuteType.Once || _executeType == ExecuteType.Until;
                    ExecuteIntervalReadOnly = _executeType == ExecuteType.Once;
                    CanStopExecute = _executeType == ExecuteType.Until;
                    OnPropertyChanged("ExecuteType");
                }
            }
        }

        /// <summary>
        /// 执行次数是否只读
        /// </summary>
        public bool ExecuteCountReadOnly
        {
            get { return _executeCountReadOnly; }
            set
            {
                if (_executeCountReadOnly != value)
                {
                    _executeCountReadOnly = value;
                    OnPropertyChanged("ExecuteCountReadOnly");
                }
            }
        }

        /// <summary>
        /// 执行间隔是否只读
        /// </summary>
        public bool ExecuteIntervalReadOnly
        {
            get { return _executeIntervalReadOnly; }
            set
            {
                if (_executeIntervalReadOnly != value)
                {
                    _executeIntervalReadOnly = value;
                    OnPropertyChanged("ExecuteIntervalReadOnly");
                }
            }
        }

        /// <summary>
        /// 能否停止执行
        /// </summary>
        public bool CanStopExecute
        {
            get { return _canStopExecute; }
            set
            {
                if (_canStopExecute != value)
                {
                    _canStopExecute = value;
                    OnPropertyChanged("CanStopExecute");
                }
            }
        }


        /// <summary>
        /// The label order matches SetExecuteString and the mapping in ExecuteTypeString.
        /// </summary>
        public string[] ExecuteTypeList { get; set; } = { "一次", "多次", "直到" };

        public ScriptStrategyViewModel(IScriptStrategy iScriptStrategy)
        {
            Model = iScriptStrategy;
            LoadModel();
        }

        /// <summary>
        /// 设置执行类型
        /// </summary>
        /// <returns></returns>
        private string SetExecuteString(ExecuteType execute)
        {
            // An enum value other than the three listed gives an empty string. Fed back into
            // ExecuteTypeString, that empty string turns the type into Until.
            switch (execute)
            {
                case ExecuteType.Once:
                    return "一次";
                case ExecuteType.Recycle:
                    return "多次";
                case ExecuteType.Until:
                    return "直到";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public override void LoadModel()
        {
            IScriptStrategy iScriptStrategy = Model as IScriptStrategy;
            if (iScriptStrategy == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            ExecuteCount = iScriptStrategy.ExecuteCount;
            this.Name = iScriptStrategy.Name;
            ExecuteInterval = iScriptStrategy.ExecuteInterval;
            StartScriptRule = iScriptStrategy.StartScriptRule;
            StopScriptRule = iScriptStrategy.StopScriptRule;
            // The enum is set before the text. The text derived from it maps back to the same
            // enum, so for known types the second assignment changes nothing.
            ExecuteType = iScriptStrategy.ExecuteType;
            ExecuteTypeString = SetExecuteString(ExecuteType);
            // Both rules must be non-null here. Modes other than Expression and Event leave the
            // display text unset, and the getters then supply the fixed label for None.
            if (iScriptStrategy.StartScriptRule.ScriptMode == ScriptConditionMode.Expression)
            {
                var exp = iScriptStrategy.StartScriptRule as ExpressionScriptRule;
                // A rule in Expression mode that is not an ExpressionScriptRule yields null
                // through the null-conditional access.
                StartStrategyString = exp?.Expression;
            }
            else if (iScriptStrategy.StartScriptRule.ScriptMode == ScriptConditionMode.Event)
            {
                StartStrategyString = "事件";
            }
            if (iScriptStrategy.StopScriptRule.ScriptMode == ScriptConditionMode.Expression)
            {
                var exp = iScriptStrategy.StopScriptRule as ExpressionScriptRule;
                StopStrategyString = exp?.Expression;
            }
            else if (iScriptStrategy.StopScriptRule.ScriptMode == ScriptConditionMode.Event)
            {
                StopStrategyString = "事件";
            }
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        public override void SaveModel()
        {
            IScriptStrategy iScriptStrategy = Model as IScriptStrategy;
            if (iScriptStrategy == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // Assignments run in order. If one model setter throws, the later ones are skipped,
            // and the exception is only logged, so the caller gets no error.
            try
            {
                iScriptStrategy.ExecuteCount = ExecuteCount;
                iScriptStrategy.Name = Name;
                iScriptStrategy.ExecuteInterval = ExecuteInterval;
                iScriptStrategy.StartScriptRule = StartScriptRule;
                iScriptStrategy.StopScriptRule = StopScriptRule;
                iScriptStrategy.ExecuteType = ExecuteType;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
    }
}
