/*
 * View models for a digital preset alarm rule: a parent view model holding up to three child view
 * models for the child rule items named "On", "Off" and "BoolChanged". The parent constructor
 * walks the rule's ChildRules and builds a child for each matching name, and each child copies its
 * rule item's fields into bindable properties. SaveModel on the parent first has each child write
 * its properties back, then clears and rebuilds ChildRules in the fixed order On, Off,
 * BoolChanged. Clone copies the children one by one and points each copy's Parent at the new
 * parent.
 */
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Runtime.CompilerServices;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// Editor for the child rule item the parent finds under the name "On".
    /// </summary>
    public class OPenDigitalPresetViewModel : DigitalPresetBaseViewModel
    {
        /// <summary>
        /// When the rule item is null, the constructor returns before setting Name or calling
        /// LoadModel, so the properties keep their defaults until SaveModel creates an item.
        /// </summary>
        public OPenDigitalPresetViewModel(DigitalPresetViewModel parent, DigitalCalculatorRuleItem digitalCalculatorRuleItem) : base(parent, digitalCalculatorRuleItem)
        {
            this.Parent = parent;

            this.Model = digitalCalculatorRuleItem;

            if (this.Model == null) return;

            Name = digitalCalculatorRuleItem.Name;

            LoadModel();
        }

        public override void LoadModel()
        {
            var RuleItem = this.Model as DigitalCalculatorRuleItem;

            this.Enable = RuleItem.Enable;

            // The level is held both as its integer value, for binding, and as the enum member's
            // name in AlarmLevelText.
            this.AlarmLevel = (int)RuleItem.AlarmLevel;

            this.AlarmLevelText = RuleItem.AlarmLevel.ToString();

            this.Description = RuleItem.Description;

            this.AlarmContent = RuleItem.AlarmContent;
        }

        public override void SaveModel()
        {
            // SaveModel creates an item when there is none, so the parent always gets one to add
            // to ChildRules; the integer level is cast back to the AlarmLevel enum.
            if (this.Model == null) //如果没有，默认新建一个
                this.Model = new DigitalCalculatorRuleItem();

            var RuleItem = this.Model as DigitalCalculatorRuleItem;

            if (RuleItem == null) return;

            RuleItem.Name = Name;

            RuleItem.Enable = this.Enable;

            RuleItem.AlarmLevel = (AlarmLevel)this.AlarmLevel;

            RuleItem.Description = this.Description;

            RuleItem.AlarmContent = this.AlarmContent;
        }

        /// <summary>
        /// The copy starts with a null parent and a blank rule item, so its constructor loads blank
        /// values; the object initializer runs afterwards and overwrites them.
        /// DigitalPresetViewModel.Clone sets Parent afterwards.
        /// </summary>
        public override DigitalPresetBaseViewModel Clone()
        {
            return new OPenDigitalPresetViewModel(null, new DigitalCalculatorRuleItem())
            {
                Name = this.Name,
                Enable = this.Enable,

                AlarmLevel = AlarmLevel,

                Description = this.Description,

                AlarmContent = this.AlarmContent,
            }
            ;
        }
    }

    /// <summary>
    /// Editor for the "Off" child rule item; it loads, saves and clones exactly as the "On" editor
    /// does.
    /// </summary>
    public class CloseDigitalPresetViewModel : DigitalPresetBaseViewModel
    {
        public CloseDigitalPresetViewModel(DigitalPresetViewModel parent, DigitalCalculatorRuleItem digitalCalculatorRuleItem) : base(parent, digitalCalculatorRuleItem)
        {
            this.Parent = parent;

            this.Model = digitalCalculatorRuleItem;

            if (this.Model == null) return;

            Name = digitalCalculatorRuleItem.Name;

            LoadModel();
        }

        public override void LoadModel()
        {
            var RuleItem = this.Model as DigitalCalculatorRuleItem;

            this.Enable = RuleItem.Enable;

            this.AlarmLevel = (int)RuleItem.AlarmLevel;

            this.AlarmLevelText = RuleItem.AlarmLevel.ToString();

            this.Description = RuleItem.Description;

            this.AlarmContent = RuleItem.AlarmContent;
        }

        public override void SaveModel()
        {
            if (this.Model == null) //如果没有，默认新建一个
                this.Model = new DigitalCalculatorRuleItem();

            var RuleItem = this.Model as DigitalCalculatorRuleItem;

            if (RuleItem == null) return;

            RuleItem.Name = Name;

            RuleItem.Enable = this.Enable;

            RuleItem.AlarmLevel = (AlarmLevel)this.AlarmLevel;

            RuleItem.Description = this.Description;

            RuleItem.AlarmContent = this.AlarmContent;
        }

        public override DigitalPresetBaseViewModel Clone()
        {
            return new CloseDigitalPresetViewModel(null, new DigitalCalculatorRuleItem())
            {
                Name = this.Name,
                Enable = this.Enable,

                AlarmLevel = AlarmLevel,

                Description = this.Description,

                AlarmContent = this.AlarmContent,
            }
            ;
        }
    }

    /// <summary>
    /// Editor for the "BoolChanged" child, which uses the changed-value rule item type.
    /// </summary>
    public class ChangeDigitalPresetViewModel : DigitalPresetBaseViewModel
    {
        public ChangeDigitalPresetViewModel(DigitalPresetViewModel parent, DigitagChangedRuleItem digitalCalculatorRuleItem) : base(parent, digitalCalculatorRuleItem)
        {
            this.Parent = parent;

            this.Model = digitalCalculatorRuleItem;

            if (this.Model == null) return;

            Name = digitalCalculatorRuleItem.Name;

            LoadModel();
        }

        public override void LoadModel()
        {
            var RuleItem = this.Model as DigitagChangedRuleItem;

            this.Enable = RuleItem.Enable;

            this.AlarmLevel = (int)RuleItem.AlarmLevel;

            this.AlarmLevelText = RuleItem.AlarmLevel.ToString();

            this.Description = RuleItem.Description;

            this.AlarmContent = RuleItem.AlarmContent;
        }

        /// <summary>
        /// Unlike the On and Off editors, this SaveModel does not create an item when Model is
        /// null. It returns without writing, and the parent then adds nothing for this child.
        /// </summary>
        public override void SaveModel()
        {
            var RuleItem = this.Model as DigitagChangedRuleItem;

            if (RuleItem == null) return;

            RuleItem.Name = Name;

            RuleItem.Enable = this.Enable;

            RuleItem.AlarmLevel = (AlarmLevel)this.AlarmLevel;

            RuleItem.Description = this.Description;

            RuleItem.AlarmContent = this.AlarmContent;
        }

        public override DigitalPresetBaseViewModel Clone()
        {
            // The copy starts with a blank changed-value item; its values come from the
            // initializer, as in the other editors.
            return new ChangeDigitalPresetViewModel(null, new DigitagChangedRuleItem())
            {
                Name = this.Name,
                Enable = this.Enable,

                AlarmLevel = AlarmLevel,

                Description = this.Description,

                AlarmContent = this.AlarmContent,
            }
            ;
        }
    }

    /// <summary>
    /// Parent editor for a whole digital preset rule, made of up to three optional child editors.
    /// </summary>
    public class DigitalPresetViewModel : BaseViewModel, IRuleItemViewModel
    {
        public OPenDigitalPresetViewModel OPenDigitalPresetViewModel { get; set; }

        /// <summary>
        /// Holds the "On" item that the last SaveModel added to ChildRules; it is null when that
        /// child was absent.
        /// </summary>
        public DigitalCalculatorRuleItem OpenDigitalCalculatorRuleItem;

        public CloseDigitalPresetViewModel CloseDigitalPresetViewModel { get; set; }

        public DigitalCalculatorRuleItem  CloseDigitalCalculatorRuleItem;

        public ChangeDigitalPresetViewModel ChangeDigitalPresetViewModel { get; set; }

        public DigitagChangedRuleItem  DigitagChangedRuleItem;

        /// <summary>
        /// 为了属性信息展示正常，需增加Model
        /// </summary>
        protected override bool IsModelMap { get; set; } = false;

        public DigitalPresetRule DigitalPresetRule { get; set; }

        /// <summary>
        /// When false, SaveModel writes every child item it adds with Enable set to false.
        /// </summary>
        public bool IsSave { get; set; } = true;

        /// <summary>
        /// 规则类型
        /// </summary>
        public Alarm.Interface.AlarmRuleType AlarmRuleType { get; set; } = Alarm.Interface.AlarmRuleType.DigitalPreset;

        /// <summary>
        /// With a null rule the constructor returns early, so no child editors are built and
        /// DigitalPresetRule stays unset.
        /// </summary>
        public DigitalPresetViewModel(DigitalPresetRule digitalPresetRule)
        {
            this.Model = digitalPresetRule;

            if (this.Model == null) return;

            Name = digitalPresetRule.Name;

            DigitalPresetRule = digitalPresetRule;

            if (DigitalPresetRule!=null)
            {
                if (DigitalPresetRule.ChildRules?.Count > 0)
                {
                    foreach (var item in DigitalPresetRule.ChildRules)
                    {
                        // Names must match exactly, and items with any other name are ignored. If
                        // two items share a name, the later one replaces the earlier editor. An
                        // item whose type does not fit the cast yields an editor with a null
                        // model.
                        if(item.Name=="On") OPenDigitalPresetViewModel = new OPenDigitalPresetViewModel(this, item as DigitalCalculatorRuleItem);

                        if (item.Name == "Off") CloseDigitalPresetViewModel = new CloseDigitalPresetViewModel(this, item as DigitalCalculatorRuleItem);

                        if (item.Name == "BoolChanged") ChangeDigitalPresetViewModel = new ChangeDigitalPresetViewModel(this, item as DigitagChangedRuleItem);
                    }

                }
            }
        }

        /// <summary>
        /// A missing rule is created and stored as both Model and DigitalPresetRule, so the
        /// ChildRules calls below have a target.
        /// </summary>
        public override void SaveModel()
        {
            if (Model == null)
                Model = DigitalPresetRule = new DigitalPresetRule();

            // Clearing first keeps repeated saves from adding the same items twice.
            DigitalPresetRule.ChildRules.Clear();

            // A child view model that is missing is skipped, so its rule is not added.
            OPenDigitalPresetViewModel?.SaveModel();

            OpenDigitalCalculatorRuleItem = OPenDigitalPresetViewModel?.Model as DigitalCalculatorRuleItem;

            // This runs after the child's SaveModel has copied its own Enable, so the false value
            // wins. The child editor's Enable property stays as it was.
            if (!IsSave && OpenDigitalCalculatorRuleItem != null)
            {
                OpenDigitalCalculatorRuleItem.Enable = false;
            }

            if (OpenDigitalCalculatorRuleItem != null)
                DigitalPresetRule?.ChildRules.Add(OpenDigitalCalculatorRuleItem);

            // Items are added in the order On, Off, BoolChanged, whatever order they had when
            // loaded.
            CloseDigitalPresetViewModel?.SaveModel();

            CloseDigitalCalculatorRuleItem = CloseDigitalPresetViewModel?.Model as DigitalCalculatorRuleItem;
            if (!IsSave && CloseDigitalCalculatorRuleItem != null)
            {
                CloseDigitalCalculatorRuleItem.Enable = false;
            }
            if (CloseDigitalCalculatorRuleItem != null)
                DigitalPresetRule?.ChildRules.Add(CloseDigitalCalculatorRuleItem);

            ChangeDigitalPresetViewModel?.SaveModel();
            DigitagChangedRuleItem = ChangeDigitalPresetViewModel?.Model as DigitagChangedRuleItem;
            if (!IsSave && DigitagChangedRuleItem != null)
            {
                DigitagChangedRuleItem.Enable = false;
            }
            if (DigitagChangedRuleItem != null)
                DigitalPresetRule?.ChildRules.Add(DigitagChangedRuleItem);
        }

        /// <summary>
        /// Loading happens in the constructor, which builds the child editors from ChildRules.
        /// </summary>
        public override void LoadModel()
        {

        }

        /// <summary>
        /// The copy is built from a new empty rule, so its constructor creates no children; each
        /// child is cloned here instead. Because a child's Clone passes a null parent, each copy's
        /// Parent is set to the new parent afterwards.
        /// </summary>
        public IRuleItemViewModel Clone()
        {
            var DigitalPresetViewModel = new DigitalPresetViewModel(new DigitalPresetRule());

            DigitalPresetViewModel.Name = this.Name;

            DigitalPresetViewModel.OPenDigitalPresetViewModel = this.OPenDigitalPresetViewModel?.Clone() as OPenDigitalPresetViewModel;
            DigitalPresetViewModel.CloseDigitalPresetViewModel = this.CloseDigitalPresetViewModel?.Clone() as CloseDigitalPresetViewModel;
            DigitalPresetViewModel.ChangeDigitalPresetViewModel = this.ChangeDigitalPresetViewModel?.Clone() as ChangeDigitalPresetViewModel;

            if (DigitalPresetViewModel.OPenDigitalPresetViewModel != null)
                DigitalPresetViewModel.OPenDigitalPresetViewModel.Parent = DigitalPresetViewModel;

            if (DigitalPresetViewModel.CloseDigitalPresetViewModel != null)
                DigitalPresetViewModel.CloseDigitalPresetViewModel.Parent = DigitalPresetViewModel;

            if (DigitalPresetViewModel.ChangeDigitalPresetViewModel != null)
                DigitalPresetViewModel.ChangeDigitalPresetViewModel.Parent = DigitalPresetViewModel;

            return DigitalPresetViewModel;
        }

        /// <summary>
        /// 清理ViewModel
        /// </summary>
        public override void ClearMapViewModel()
        {
            // Child editors are cleared before the parent's own state.
            this.OPenDigitalPresetViewModel?.ClearMapViewModel();
            this.CloseDigitalPresetViewModel?.ClearMapViewModel();
            this.ChangeDigitalPresetViewModel?.ClearMapViewModel();
            base.ClearMapViewModel();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}
