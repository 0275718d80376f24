/*
 * Edits a digital preset rule made of up to three child items, each shown through its own row view
 * model: "On" through OPenDigitalPresetViewModel, "Off" through CloseDigitalPresetViewModel and
 * "BoolChanged" through ChangeDigitalPresetViewModel. The constructor sorts the rule's children by
 * name. SaveModel asks each row to save and then rebuilds the rule's ChildRules from their Model
 * items. Clone builds a separate copy whose cloned rows point to the copy as their parent.
 */
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    public class DigitalPresetViewModel : BaseViewModel, IRuleItemViewModel
    {
        #region 属性
        protected override bool IsModelMap { get; set; }
        /// <summary>
        /// 开出ViewModel
        /// </summary>
        public OPenDigitalPresetViewModel OPenDigitalPresetViewModel { get; set; }
        /// <summary>
        /// 闭出ViewModel
        /// </summary>
        public CloseDigitalPresetViewModel CloseDigitalPresetViewModel { get; set; }
        /// <summary>
        /// 变位ViewModel
        /// </summary>
        public ChangeDigitalPresetViewModel ChangeDigitalPresetViewModel { get; set; }
        /// <summary>
        /// DigitalPresetRule
        /// </summary>
        public DigitalPresetRule DigitalPresetRule { get; set; }
        /// <summary>
        /// 开出
        /// </summary>
        public DigitalCalculatorRuleItem OpenDigitalCalculatorRuleItem;
        /// <summary>
        /// 闭出
        /// </summary>
        public DigitalCalculatorRuleItem CloseDigitalCalculatorRuleItem;
        /// <summary>
        /// 变 位
        /// </summary>
        public DigitagChangedRuleItem DigitagChangedRuleItem;
        /// <summary>
        /// 保存重用规则，重用的无需保存
        /// </summary>
        public bool IsSave { get; set; } = true;
        /// <summary>
        /// 规则类别设置，由于属性面板所选规则由规则类型控制的，因此添加属性控制，与model的预设规则区分开
        /// </summary>
        public RuleType AlarmRuleType { get; set; } = RuleType.DigitalPresetRule;
        #endregion

        #region 构造函数
        /// <summary>
        /// 开关量预设规则配置构造函数
        /// </summary>
        /// <param name="digitalPresetRule"></param>
        public DigitalPresetViewModel(DigitalPresetRule digitalPresetRule)
        {
            // Model is set first. A null rule returns at once, leaving DigitalPresetRule and all
            // three row view models null.
            Model = digitalPresetRule;
            if (Model == null)
            {
                return;
            }
            Name = digitalPresetRule.Name;
            DigitalPresetRule = digitalPresetRule;
            if (DigitalPresetRule != null)
            {
                if (DigitalPresetRule.ChildRules?.Count > 0)
                {
                    // Children are matched by exact name, and other names are ignored. If a name
                    // appears twice, the later item replaces the earlier row. A child whose type
                    // does not match its name is cast to null, so its row gets a null item.
                    foreach (var childRule in DigitalPresetRule.ChildRules)
                    {
                        if (childRule.Name == "On")
                        {
                            DigitalCalculatorRuleItem digitalCalculatorRuleItem = childRule as DigitalCalculatorRuleItem;
                            OPenDigitalPresetViewModel = new OPenDigitalPresetViewModel(this, digitalCalculatorRuleItem);
                        }
                        if (childRule.Name == "Off")
                        {
                            DigitalCalculatorRuleItem digitalCalculatorRuleItem = childRule as DigitalCalculatorRuleItem;
                            CloseDigitalPresetViewModel = new CloseDigitalPresetViewModel(this, digitalCalculatorRuleItem);
                        }
                        if (childRule.Name == "BoolChanged")
                        {
                            DigitagChangedRuleItem digitagChangedRuleItem = childRule as DigitagChangedRuleItem;
                            ChangeDigitalPresetViewModel = new ChangeDigitalPresetViewModel(this, digitagChangedRuleItem);
                        }
                    }
                }
            }
        }

        #endregion

        #region 方法
        public override void SaveModel()
        {
            // A view model built without a rule gets a new empty DigitalPresetRule here, so the
            // steps below have a rule to write to.
            if (Model == null)
            {
                Model = DigitalPresetRule = new DigitalPresetRule();
            }
            // The child list is rebuilt from scratch on each save, in the fixed order On, Off,
            // BoolChanged.
            DigitalPresetRule.ChildRules.Clear();
            #region 开出规则
            // A missing child view model is skipped, so its item is not added.
            OPenDigitalPresetViewModel?.SaveModel();
            // The public field is refreshed on every save and becomes null when there is no On
            // row.
            OpenDigitalCalculatorRuleItem = OPenDigitalPresetViewModel?.Model as DigitalCalculatorRuleItem;
            // With IsSave false, the item is still added to the rule but is switched off.
            if (!IsSave && OpenDigitalCalculatorRuleItem != null)
            {
                OpenDigitalCalculatorRuleItem.Enable = false;
            }
            if (OpenDigitalCalculatorRuleItem != null)
            {
                DigitalPresetRule?.ChildRules.Add(OpenDigitalCalculatorRuleItem);
            }
            #endregion
            #region 闭出规则
            // The Off row follows the same steps as the On row: save, collect the item, disable it
            // if IsSave is false, then add it.
            CloseDigitalPresetViewModel?.SaveModel();
            CloseDigitalCalculatorRuleItem = CloseDigitalPresetViewModel?.Model as DigitalCalculatorRuleItem;
            if (!IsSave && CloseDigitalCalculatorRuleItem != null)
            {
                CloseDigitalCalculatorRuleItem.Enable = false;
            }
            if (CloseDigitalCalculatorRuleItem != null)
            {
                DigitalPresetRule?.ChildRules.Add(CloseDigitalCalculatorRuleItem);
            }
            #endregion
            #region 变位规则
            // The BoolChanged row ends the list and follows the same steps.
            ChangeDigitalPresetViewModel?.SaveModel();
            DigitagChangedRuleItem = ChangeDigitalPresetViewModel?.Model as DigitagChangedRuleItem;
            if (!IsSave && DigitagChangedRuleItem != null)
            {
                DigitagChangedRuleItem.Enable = false;
            }
            if (DigitagChangedRuleItem != null)
            {
                DigitalPresetRule?.ChildRules.Add(DigitagChangedRuleItem);
            }
            #endregion
        }

        public override void LoadModel()
        {
        }

        public IRuleItemViewModel Clone()
        {
            // The copy starts from a new empty rule, so its constructor creates no rows. Only Name
            // and the three cloned rows are carried over, and IsSave and AlarmRuleType keep their
            // defaults.
            DigitalPresetViewModel viewModel = new DigitalPresetViewModel(new DigitalPresetRule());
            viewModel.Name = Name;
            viewModel.OPenDigitalPresetViewModel = OPenDigitalPresetViewModel?.Clone() as OPenDigitalPresetViewModel;
            viewModel.CloseDigitalPresetViewModel = CloseDigitalPresetViewModel?.Clone() as CloseDigitalPresetViewModel;
            viewModel.ChangeDigitalPresetViewModel = ChangeDigitalPresetViewModel?.Clone() as ChangeDigitalPresetViewModel;
            // Cloned rows come back without a parent, so each existing one is attached to the new
            // view model.
            if (viewModel.OPenDigitalPresetViewModel != null)
            {
                viewModel.OPenDigitalPresetViewModel.Parent = viewModel;
            }
            if (viewModel.CloseDigitalPresetViewModel != null)
            {
                viewModel.CloseDigitalPresetViewModel.Parent = viewModel;
            }
            if (viewModel.ChangeDigitalPresetViewModel != null)
            {
                viewModel.ChangeDigitalPresetViewModel.Parent = viewModel;
            }
            return viewModel;
        }

        public override void ClearMapViewModel()
        {
            // Each row clears its own mapping before the base class clears this view model's
            // mapping.
            OPenDigitalPresetViewModel?.ClearMapViewModel();
            CloseDigitalPresetViewModel?.ClearMapViewModel();
            ChangeDigitalPresetViewModel?.ClearMapViewModel();
            base.ClearMapViewModel();
        }
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}
