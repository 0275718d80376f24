/*
 * Edits an analog rate-of-change alarm rule through a parent view model that holds one "high" and
 * one "low" child, each copying a rule item's fields into properties that raise change
 * notifications. The parent constructor takes the rule's first child rule as the high item and its
 * second as the low item. Each child loads its item in its own constructor. On save, the parent
 * clears the rule's child list, has each child write its properties back into its own item, then
 * re-adds both items in the same high-then-low order. Clone builds detached copies over fresh rule
 * items and re-points each copy's Parent at the new parent.
 */
using ZALVIRIO.SCADA.Alarm.Helper;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using Interfaces = ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// Enum-typed fields of the rule item are held as int properties, and the matching dictionaries
    /// supply the choices keyed by the same ints. Each Text property is filled from the enum member
    /// name on load and is never written back; only the int is saved.
    /// </summary>
    public class AnalogRateHiViewModel : BaseViewModel
    {
        public Interfaces.UICommand ChooseLimitValueUICommand { get; set; }
        public Interfaces.UICommand DeleteLimitValueUICommand { get; set; }
        /// <summary>
        /// Dictionaries and commands are created before Model is set and LoadModel runs. Because
        /// LoadModel is virtual, a derived class's override runs here inside the base constructor,
        /// before the derived constructor body has run.
        /// </summary>
        public AnalogRateHiViewModel(AnalogRateViewModel parent, RateOfChangeRuleItem alarmRuleitem)
        {
            Parent = parent;
            // The keys are ints so that LoadModel can cast each enum to int and SaveModel can cast
            // the int back to the enum without any lookup.
            DicRateOfChangeType = EnumHelper.ConvertEnumToDictionary<RateOfChangeType, int, string>();
            DicRateOneWayType = EnumHelper.ConvertEnumToDictionary<RateOneWayType, int, string>();
            DicAlarmLevel = EnumHelper.ConvertEnumToDictionary<AlarmLevel, int, string>();
            DicROCUnitType = EnumHelper.ConvertEnumToDictionary<ROCUnitType, int, string>();

            ChooseLimitValueUICommand = new Interfaces.UICommand(new DelegateCommand(ChooseLimitValue));
            DeleteLimitValueUICommand = new Interfaces.UICommand(new DelegateCommand(DeleteLimitValue));
            Model = alarmRuleitem;
            LoadModel();
        }
        protected override bool IsModelMap { get; set; } = true;

        private bool _Enable;
        public bool Enable
        {
            get => _Enable;
            set
            {
                if (value != _Enable)
                {
                    _Enable = value;
                    OnPropertyChanged(nameof(Enable));
                }
            }
        }
        private Dictionary<int, string> _DicRateOfChangeType = new Dictionary<int, string>();
        public Dictionary<int, string> DicRateOfChangeType
        {
            get => _DicRateOfChangeType;
            set
            {
                if (value != _DicRateOfChangeType)
                {
                    _DicRateOfChangeType = value;
                    OnPropertyChanged(nameof(DicRateOfChangeType));
                }
            }
        }
        private string _RateOfChangeText;
        public string RateOfChangeText
        {
            get => _RateOfChangeText;
            set
            {
                if (value != _RateOfChangeText)
                {
                    _RateOfChangeText = value;
                    OnPropertyChanged(nameof(RateOfChangeText));
                }
            }
        }
        /// <summary>
        /// Holds the model's RateOfChangeType as an int, even though the property name differs from
        /// the model's.
        /// </summary>
        private int _RateOfChange;
        public int RateOfChange
        {
            get => _RateOfChange;
            set
            {
                if (value != _RateOfChange)
                {
                    _RateOfChange = value;
                    OnPropertyChanged(nameof(RateOfChange));
                }
            }
        }
        private bool _IsOneWay;
        public bool IsOneWay
        {
            get => _IsOneWay;
            set
            {
                if (value != _IsOneWay)
                {
                    _IsOneWay = value;
                    OnPropertyChanged(nameof(IsOneWay));
                }
            }
        }
        private Dictionary<int, string> _DicRateOneWayType;
        public Dictionary<int, string> DicRateOneWayType
        {
            get => _DicRateOneWayType;
            set
            {
                if (value != _DicRateOneWayType)
                {
                    _DicRateOneWayType = value;
                    OnPropertyChanged(nameof(DicRateOneWayType));
                }
            }
        }
        private string _RateOneWayTypeText;
        public string RateOneWayTypeText
        {
            get => _RateOneWayTypeText;
            set
            {
                if (value != _RateOneWayTypeText)
                {
                    _RateOneWayTypeText = value;
                    OnPropertyChanged(nameof(RateOneWayTypeText));
                }
            }
        }

        private int _RateOneWayType;
        public int RateOneWayType
        {
            get => _RateOneWayType;
            set
            {
                if (value != _RateOneWayType)
                {
                    _RateOneWayType = value;
                    OnPropertyChanged(nameof(RateOneWayType));
                }
            }
        }
        /// <summary>
        /// Typed object because it holds either the value loaded from the model or the variable
        /// name string chosen in ChooseLimitValue. The setter compares with reference inequality on
        /// object, so assigning a new boxed number equal to the current one still raises a change
        /// notification.
        /// </summary>
        private object _LimitValue;
        [Reference("限定值", ConvertType = typeof(AlarmRefConverter))]
        public object LimitValue
        {
            get => _LimitValue;
            set
            {
                if (value != _LimitValue)
                {
                    _LimitValue = value;
                    OnPropertyChanged(nameof(LimitValue));
                }
            }
        }
        private Dictionary<int, string> _DicROCUnitType;
        public Dictionary<int, string> DicROCUnitType
        {
            get => _DicROCUnitType;
            set
            {
                if (value != _DicROCUnitType)
                {
                    _DicROCUnitType = value;
                    OnPropertyChanged(nameof(DicROCUnitType));
                }
            }
        }
        private string _ROCUnitTypeText;
        public string ROCUnitTypeText
        {
            get => _ROCUnitTypeText;
            set
            {
                if (value != _ROCUnitTypeText)
                {
                    _ROCUnitTypeText = value;
                    OnPropertyChanged(nameof(ROCUnitTypeText));
                }
            }
        }

        private int _ROCUnitType;
        public int ROCUnitType
        {
            get => _ROCUnitType;
            set
            {
                if (value != _ROCUnitType)
                {
                    _ROCUnitType = value;
                    OnPropertyChanged(nameof(ROCUnitType));
                }
            }
        }
        private Dictionary<int, string> _DicAlarmLevel;
        public Dictionary<int, string> DicAlarmLevel
        {
            get => _DicAlarmLevel;
            set
            {
                if (value != _DicAlarmLevel)
                {
                    _DicAlarmLevel = value;
                    OnPropertyChanged(nameof(DicAlarmLevel));
                }
            }
        }
        private string _AlarmLevelText;
        public string AlarmLevelText
        {
            get => _AlarmLevelText;
            set
            {
                if (value != _AlarmLevelText)
                {
                    _AlarmLevelText = value;
                    OnPropertyChanged(nameof(AlarmLevelText));
                }
            }
        }

        private int _AlarmLevel;
        public int AlarmLevel
        {
            get => _AlarmLevel;
            set
            {
                if (value != _AlarmLevel)
                {
                    _AlarmLevel = value;
                    OnPropertyChanged(nameof(AlarmLevel));
                }
            }
        }
        private string _Description;
        public string Description
        {
            get => _Description;
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }
        private string _AlarmContent;
        public string AlarmContent
        {
            get => _AlarmContent;
            set
            {
                if (value != _AlarmContent)
                {
                    _AlarmContent = value;
                    OnPropertyChanged(nameof(AlarmContent));
                }
            }
        }

        /// <summary>
        /// When false, SaveModel, Clone and SaveRateHi write Enable as false in place of the
        /// current Enable; this view model's own Enable stays as it is.
        /// </summary>
        public bool IsSave { get; set; } = true;

        /// <summary>
        /// Returns without touching any property when Model is not a RateOfChangeRuleItem,
        /// including when it is null. That happens when the parent's first child rule has a
        /// different type and the "as" cast yields null. For example, a rule of type
        /// RateOfChangeType member X sets RateOfChange to X's int value and RateOfChangeText to
        /// "X".
        /// </summary>
        public override void LoadModel()
        {
            if (!(Model is RateOfChangeRuleItem item))
            {
                return;
            }
            Name = item.Name;
            RateOfChangeRuleItem rr = item as RateOfChangeRuleItem;
            Enable = rr.Enable;
            RateOneWayType = (int)rr.RateOneWayType;
            RateOneWayTypeText = rr.RateOneWayType.ToString();
            IsOneWay = rr.IsOneWay;
            RateOfChange = (int)rr.RateOfChangeType;
            RateOfChangeText = rr.RateOfChangeType.ToString();
            LimitValue = rr.LimitValue;
            ROCUnitType = (int)rr.ROCUnitType;
            ROCUnitTypeText = rr.ROCUnitType.ToString();
            AlarmLevel = (int)rr.AlarmLevel;
            AlarmLevelText = rr.AlarmLevel.ToString();
            Description = rr.Description;
            AlarmContent = rr.AlarmContent;
        }

        /// <summary>
        /// There is no type check here: Model must be a RateOfChangeRuleItem, or the first
        /// assignment throws NullReferenceException. The Text properties are not saved; only the
        /// int selections are cast back to their enums.
        /// </summary>
        public override void SaveModel()
        {
            var rr = Model as RateOfChangeRuleItem;
            if (!IsSave)
            {
                rr.Enable = false;
            }
            else
            {
                rr.Enable = Enable;
            }
            rr.Name = Name;
            // A cast from int to an enum accepts any int, including one that is not a key in
            // DicRateOneWayType, so the stored value is not range-checked.
            rr.RateOneWayType = (RateOneWayType)RateOneWayType;
            rr.IsOneWay = IsOneWay;
            rr.RateOfChangeType = (RateOfChangeType)RateOfChange;
            rr.LimitValue = LimitValue;
            rr.ROCUnitType = (ROCUnitType)ROCUnitType;
            rr.AlarmLevel = (AlarmLevel)AlarmLevel;
            rr.Description = Description;
            rr.AlarmContent = AlarmContent;
        }

        /// <summary>
        /// The copy is built over a fresh RateOfChangeRuleItem with a null Parent, and its
        /// constructor's LoadModel first fills it from that blank item. The assignments below then
        /// overwrite the editable values. The Text properties are not copied, so they keep the
        /// names of the blank item's default enum values. LimitValue is copied as a reference. The
        /// caller sets Parent, as AnalogRateViewModel.Clone does.
        /// </summary>
        public AnalogRateHiViewModel Clone()
        {
            AnalogRateHiViewModel cloneViewModel = new AnalogRateHiViewModel(null, new RateOfChangeRuleItem());
            if (!IsSave)
            {
                cloneViewModel.Enable = false;
            }
            else
            {
                cloneViewModel.Enable = Enable;
            }
            cloneViewModel.Name = Name;
            cloneViewModel.RateOneWayType = RateOneWayType;
            cloneViewModel.IsOneWay = IsOneWay;
            cloneViewModel.RateOfChange = RateOfChange;
            cloneViewModel.LimitValue = LimitValue;
            cloneViewModel.ROCUnitType = ROCUnitType;
            cloneViewModel.AlarmLevel = AlarmLevel;
            cloneViewModel.Description = Description;
            cloneViewModel.AlarmContent = AlarmContent;
            return cloneViewModel;
        }
        /// <summary>
        /// Copies the editable values into another view model, leaving out Name and the Text
        /// properties. The target's Model is only updated when the target's SaveModel runs.
        /// </summary>
        public void SaveRateHi(AnalogRateHiViewModel viewModel)
        {
            if (!IsSave)
            {
                viewModel.Enable = false;
            }
            else
            {
                viewModel.Enable = Enable;
            }
            viewModel.RateOneWayType = RateOneWayType;
            viewModel.IsOneWay = IsOneWay;
            viewModel.RateOfChange = RateOfChange;
            viewModel.LimitValue = LimitValue;
            viewModel.ROCUnitType = ROCUnitType;
            viewModel.AlarmLevel = AlarmLevel;
            viewModel.Description = Description;
            viewModel.AlarmContent = AlarmContent;
        }

        /// <summary>
        /// Opens the variable browser limited to variables and variable groups. A null or empty
        /// result leaves LimitValue unchanged. Exceptions are logged and shown instead of
        /// propagating. The object return and params signature fit DelegateCommand, and the result
        /// is always null.
        /// </summary>
        private object ChooseLimitValue(params object[] paremeters)
        {
            try
            {
                var variable = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>
                            {
                                ModuleType.Variable,
                                ModuleType.VariableGroup
                            });
                if (string.IsNullOrEmpty(variable)) return null;
                LimitValue = variable;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }
            return null;
        }

        /// <summary>
        /// 删除限定值
        /// </summary>
        /// <returns></returns>
        private object DeleteLimitValue(params object[] paremeters)
        {
            LimitValue = null;
            // The setter already notifies when the value changes. This second call raises the
            // notification even when LimitValue was already null.
            OnPropertyChanged(nameof(LimitValue));
            return null;
        }
    }

    /// <summary>
    /// Adds NoChangeLimitValue, which maps to the model's NoChangeLowLimit and has its own pair of
    /// choose and delete commands. Every other field is handled exactly as in the base class.
    /// </summary>
    public class AnalogRateLowViewModel : AnalogRateHiViewModel
    {
        private object _noChangeLimitValue;
        /// <summary>
        /// The base constructor has already run the overridden LoadModel, so NoChangeLimitValue is
        /// loaded before the two commands below exist.
        /// </summary>
        public AnalogRateLowViewModel(AnalogRateViewModel parent, RateOfChangeLowRuleItem alarmRule) : base(parent, alarmRule)
        {
            ChooseNoChangeLimitValueUICommand = new Interfaces.UICommand(new DelegateCommand(ChooseNoChangeLimitValue));
            DeleteNoChangeLimitValueUICommand = new Interfaces.UICommand(new DelegateCommand(DeleteNoChangeLimitValue));
        }

        public Interfaces.UICommand ChooseNoChangeLimitValueUICommand { get; set; }
        public Interfaces.UICommand DeleteNoChangeLimitValueUICommand { get; set; }
        private object ChooseNoChangeLimitValue(params object[] paremeters)
        {
            try
            {
                var variable = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>
                            {
                                ModuleType.Variable,
                                ModuleType.VariableGroup
                            });
                // As in ChooseLimitValue, an empty selection keeps the current value.
                if (string.IsNullOrEmpty(variable)) return null;
                NoChangeLimitValue = variable;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }
            return null;
        }
        [Reference("无超时变化", ConvertType = typeof(AlarmRefConverter))]
        public object NoChangeLimitValue
        {
            get => _noChangeLimitValue;
            set
            {
                if (value != _noChangeLimitValue)
                {
                    _noChangeLimitValue = value;
                    OnPropertyChanged(nameof(NoChangeLimitValue));
                }
            }
        }

        /// <summary>
        /// 删除无超时变化限定值
        /// </summary>
        /// <returns></returns>
        private object DeleteNoChangeLimitValue(params object[] paremeters)
        {
            // Relies only on the setter's notification, which is raised only when the value was
            // not already null.
            NoChangeLimitValue = null;
            return null;
        }

        /// <summary>
        /// Unlike the base version, this override has no type check. Model must be a
        /// RateOfChangeLowRuleItem, and a null Model throws NullReferenceException from within the
        /// base constructor.
        /// </summary>
        public override void LoadModel()
        {
            var cc = Model as RateOfChangeLowRuleItem;
            Enable = cc.Enable;
            Name = cc.Name;
            RateOneWayType = (int)cc.RateOneWayType;
            RateOneWayTypeText = cc.RateOneWayType.ToString();
            IsOneWay = cc.IsOneWay;
            RateOfChange = (int)cc.RateOfChangeType;
            RateOfChangeText = cc.RateOfChangeType.ToString();
            LimitValue = cc.LimitValue;
            NoChangeLimitValue = cc.NoChangeLowLimit;
            ROCUnitType = (int)cc.ROCUnitType;
            ROCUnitTypeText = cc.ROCUnitType.ToString();
            AlarmLevel = (int)cc.AlarmLevel;
            AlarmLevelText = cc.AlarmLevel.ToString();
            Description = cc.Description;
            AlarmContent = cc.AlarmContent;
        }

        /// <summary>
        /// Same write-back as the base SaveModel, plus NoChangeLimitValue stored into
        /// NoChangeLowLimit.
        /// </summary>
        public override void SaveModel()
        {
            var rr = Model as RateOfChangeLowRuleItem;
            if (!IsSave)
            {
                rr.Enable = false;
            }
            else
            {
                rr.Enable = Enable;
            }
            rr.Name = Name;
            rr.RateOneWayType = (RateOneWayType)RateOneWayType;
            rr.IsOneWay = IsOneWay;
            rr.RateOfChangeType = (RateOfChangeType)RateOfChange;
            rr.LimitValue = LimitValue;
            rr.NoChangeLowLimit = NoChangeLimitValue;
            rr.ROCUnitType = (ROCUnitType)ROCUnitType;
            rr.AlarmLevel = (AlarmLevel)AlarmLevel;
            rr.Description = Description;
            rr.AlarmContent = AlarmContent;
        }
        /// <summary>
        /// Uses a separate name because the inherited Clone returns an AnalogRateHiViewModel over a
        /// plain RateOfChangeRuleItem. Calling that on a low view model would drop
        /// NoChangeLimitValue and the low item type.
        /// </summary>
        public AnalogRateLowViewModel CloneRateLowViewModel()
        {
            AnalogRateLowViewModel cloneViewModel = new AnalogRateLowViewModel(null, new RateOfChangeLowRuleItem());
            if (!IsSave)
            {
                cloneViewModel.Enable = false;
            }
            else
            {
                cloneViewModel.Enable = Enable;
            }
            cloneViewModel.Name = Name;
            cloneViewModel.RateOneWayType = RateOneWayType;
            cloneViewModel.IsOneWay = IsOneWay;
            cloneViewModel.RateOfChange = RateOfChange;
            cloneViewModel.LimitValue = LimitValue;
            cloneViewModel.NoChangeLimitValue = NoChangeLimitValue;
            cloneViewModel.ROCUnitType = ROCUnitType;
            cloneViewModel.AlarmLevel = AlarmLevel;
            cloneViewModel.Description = Description;
            cloneViewModel.AlarmContent = AlarmContent;
            return cloneViewModel;
        }

        /// <summary>
        /// Same as SaveRateHi, plus NoChangeLimitValue.
        /// </summary>
        public void SaveRateLow(AnalogRateLowViewModel viewModel)
        {
            if (!IsSave)
            {
                viewModel.Enable = false;
            }
            else
            {
                viewModel.Enable = Enable;
            }
            viewModel.RateOneWayType = RateOneWayType;
            viewModel.IsOneWay = IsOneWay;
            viewModel.RateOfChange = RateOfChange;
            viewModel.LimitValue = LimitValue;
            viewModel.NoChangeLimitValue = NoChangeLimitValue;
            viewModel.ROCUnitType = ROCUnitType;
            viewModel.AlarmLevel = AlarmLevel;
            viewModel.Description = Description;
            viewModel.AlarmContent = AlarmContent;
        }
    }

    /// <summary>
    /// Groups the high and low child view models for one analog rate rule and forwards the save,
    /// clear and state calls to both.
    /// </summary>
    public class AnalogRateViewModel : BaseViewModel, IRuleItemViewModel, IDisposable
    {
        private AnalogRateHiViewModel _AnalogRateHiViewModel;
        public AnalogRateHiViewModel AnalogRateHiViewModel
        {
            get => _AnalogRateHiViewModel;
            set
            {
                if (value != _AnalogRateHiViewModel)
                {
                    _AnalogRateHiViewModel = value;
                    OnPropertyChanged(nameof(AnalogRateHiViewModel));
                }
            }
        }

        private AnalogRateLowViewModel _AnalogRateLowViewModel;
        public AnalogRateLowViewModel AnalogRateLowViewModel
        {
            get => _AnalogRateLowViewModel;
            set
            {
                if (value != _AnalogRateLowViewModel)
                {
                    _AnalogRateLowViewModel = value;
                    OnPropertyChanged(nameof(AnalogRateLowViewModel));
                }
            }
        }

        protected override bool IsModelMap { get; set; } = true;

        public bool IsSave { get; set; } = true;

        /// <summary>
        /// Defaults to AnalogRate and can be set freely; no code here reads it.
        /// </summary>
        public AlarmRuleType AlarmRuleType { get; set; } = AlarmRuleType.AnalogRate;

        /// <summary>
        /// A null rule leaves Name and both children unset; Clone relies on this and assigns the
        /// children afterwards. Otherwise ChildRules must have at least two entries. Index 0
        /// becomes the high child and index 1 the low child, and an entry of the wrong type reaches
        /// the child as null through the "as" cast.
        /// </summary>
        public AnalogRateViewModel(IAlarmRule alarmRule)
        {
            Model = alarmRule;
            if (alarmRule == null)
            {
                return;
            }
            Name = alarmRule.Name;
            var hiRuleItem = alarmRule.ChildRules[0] as RateOfChangeRuleItem;
            var lowRuleItem = alarmRule.ChildRules[1] as RateOfChangeLowRuleItem;
            this.AnalogRateHiViewModel = new AnalogRateHiViewModel(this, hiRuleItem);
            this.AnalogRateLowViewModel = new AnalogRateLowViewModel(this, lowRuleItem);
        }

        /// <summary>
        /// Left empty because each child loads its own rule item in its constructor.
        /// </summary>
        public override void LoadModel()
        {
        }

        /// <summary>
        /// Children are cleared before the base, and the null-conditional calls cover a view model
        /// built with a null rule whose children were never assigned.
        /// </summary>
        public override void ClearMapViewModel()
        {
            this.AnalogRateHiViewModel?.ClearMapViewModel();
            this.AnalogRateLowViewModel?.ClearMapViewModel();
            base.ClearMapViewModel();
        }

        public override void SetSelfAndChildrenState(ObjectStatus objectStatus)
        {
            this.AnalogRateHiViewModel?.SetSelfAndChildrenState(objectStatus);
            this.AnalogRateLowViewModel?.SetSelfAndChildrenState(objectStatus);
            base.SetSelfAndChildrenState(objectStatus);
        }

        /// <summary>
        /// A view model built with a null rule gets a new AnalogRateRule here. Both children must
        /// exist, and an existing Model of any other rule type makes rateRule null. The children
        /// save into the same item objects they were built over, so re-adding keeps the layout the
        /// constructor reads. For example, ChildRules [hi, low] becomes [] after Clear, [hi] after
        /// the first Add, and [hi, low] after the second.
        /// </summary>
        public override void SaveModel()
        {
            if (Model == null)
            {
                Model = new AnalogRateRule();
            }
            BaseAlarmRule rateRule = Model as AnalogRateRule;
            rateRule.ChildRules.Clear();
            this.AnalogRateHiViewModel.SaveModel();
            this.AnalogRateLowViewModel.SaveModel();
            rateRule.ChildRules.Add(this.AnalogRateHiViewModel.Model as IAlarmRuleItem);
            rateRule.ChildRules.Add(this.AnalogRateLowViewModel.Model as IAlarmRuleItem);
        }

        /// <summary>
        /// The copy starts with a null Model, so its first SaveModel creates a new AnalogRateRule
        /// rather than touching this rule. The child clones come back with null Parents, so they
        /// are pointed at the copy here.
        /// </summary>
        public IRuleItemViewModel Clone()
        {
            AnalogRateViewModel cloneViewModel = new AnalogRateViewModel(null);
            cloneViewModel.Name = Name;
            cloneViewModel.AnalogRateHiViewModel = this.AnalogRateHiViewModel.Clone();
            cloneViewModel.AnalogRateLowViewModel = this.AnalogRateLowViewModel.CloneRateLowViewModel();
            cloneViewModel.AnalogRateHiViewModel.Parent = cloneViewModel;
            cloneViewModel.AnalogRateLowViewModel.Parent = cloneViewModel;
            return cloneViewModel;
        }

        public override void Dispose()
        {
        }
    }
}
