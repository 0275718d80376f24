/*
 * Builds the one-line text summary of a data check rule set from its rule view models, filtered by
 * data check type. TurnAlarmRulesToString walks the rules, picks a formatter by each rule's
 * AlarmRuleType and appends that formatter's text. Each formatter reads the rule's child view
 * models, keeps only the enabled ones, and writes each one as comma-separated fields with "|"
 * between entries. Empty or null optional values are left out instead of being written as empty
 * fields. The formatting methods are static and share no state.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel;
using ZALVIRIO.SCADA.DataCheck;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel
{
    public class DataCheckRuleStrHelper
    {
        public DataCheckRuleStrHelper()
        {
            
        }

        /// <summary>
        /// Returns an empty string for NONE, then null for a null list (checked only after NONE),
        /// an empty string for an empty list, and otherwise the appended text of every formatter
        /// that matched.
        /// </summary>
        public static string TurnAlarmRulesToString(List<IRuleItemViewModel> rules,DataCheckType alarmType)
        {
            if (alarmType == DataCheckType.NONE)
                return string.Empty;
            StringBuilder sb = new StringBuilder();
            if (rules == null)
            {
                return null;
            }
            if (rules.Count > 0)
            {
                foreach (IRuleItemViewModel rule in rules)
                {
                    //模拟量超限
                    if (rule.AlarmRuleType == RuleType.AnalogLimit
                       && (alarmType == DataCheckType.ANALOG || alarmType == DataCheckType.NONE))
                    {
                        // Because NONE has already returned, only ANALOG reaches the three analog
                        // sections and only STRING reaches the string preset section. A limit rule
                        // that is not an AnalogLimitDatagridViewModel, or that has no children,
                        // adds nothing.
                        AnalogLimitDatagridViewModel rt = rule as AnalogLimitDatagridViewModel;
                        if (rt != null && rt.ChildViewModels?.Count > 0)
                        {
                            bool firstLimit = true;
                            foreach (BaseViewModel child in rt.ChildViewModels)
                            {
                                AnalogLimitViewModel analogRule = child as AnalogLimitViewModel;
                                if (analogRule != null && analogRule.Enable)
                                {
                                    if (!firstLimit)
                                    {
                                        sb.Append("|");
                                    }
                                    firstLimit = false;
                                    // Each entry holds the name, the optional limit value, the
                                    // calculation type and the optional description, followed by
                                    // the enable flag appended here, which is always True because
                                    // only enabled limits reach this point.
                                    string analogLimitStr = GetAnalogLimitStr(analogRule);
                                    sb.Append(analogLimitStr);
                                    sb.Append(",");
                                    // Disabled limits are skipped, and "|" separates successive
                                    // limits, e.g. "H,80,GT,True|L,10,LT,True".
                                    sb.Append(analogRule.Enable);
                                }
                            }
                        }
                    }
                    //模拟量条件限
                    if (rule.AlarmRuleType == RuleType.AnalogCondition
                        && (alarmType == DataCheckType.ANALOG || alarmType == DataCheckType.NONE))
                    {
                        // Empty text, from a failed cast or from no enabled children, skips to the
                        // next rule; each rule has a single AlarmRuleType, so the later checks
                        // would not match it anyway.
                        string analogConditionStr = GetAnalogConditionStr(rule as AnalogConditionDataGridViewModel);
                        if (string.IsNullOrEmpty(analogConditionStr))
                            continue;
                        sb.Append(analogConditionStr);
                    }
                    //模拟量偏差
                    if (rule.AlarmRuleType == RuleType.AnalogDeviation
                        && (alarmType == DataCheckType.ANALOG || alarmType == DataCheckType.NONE))
                    {
                        // When the text is empty, control falls through to the string preset
                        // check, which cannot match a deviation rule.
                        string analogDeviationStr = GetAnalogDeviationStr(rule as AnalogDeviationDatagridViewModel);
                        if(!string.IsNullOrEmpty(analogDeviationStr))
                        {
                            sb.Append(analogDeviationStr);
                            continue;
                        }                      
                    }
                    if (rule.AlarmRuleType == RuleType.StringPreset
                        && (alarmType == DataCheckType.STRING || alarmType == DataCheckType.NONE))
                    {
                        string stringPresetStr = GetStringPreset(rule as StringPresetDataGridViewModel);
                        if (!string.IsNullOrEmpty(stringPresetStr))
                        {
                            sb.Append(stringPresetStr);
                            continue;
                        }
                    }

                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes each enabled condition as Name,True followed by the limit value and the
        /// description when present, with "|" between entries. For example, C1 (limit 5, no
        /// description) and C2 (limit 8, description "hi") give "C1,True,5|C2,True,8,hi". A null
        /// rule or no enabled child gives an empty string.
        /// </summary>
        private static string GetAnalogConditionStr(AnalogConditionDataGridViewModel rule)
        {

            StringBuilder sb = new StringBuilder();
            if (rule != null)
            {
                if (rule.ChildViewModels?.Count > 0)
                {
                    foreach (BaseViewModel child in rule.ChildViewModels)
                    {
                        AnalogConditionViewModel analog = child as AnalogConditionViewModel;
                        if (analog != null && analog.Enable == true)
                        {
                            // A non-empty builder means an entry is already written, so "|" goes
                            // only between entries, never at the start.
                            if (sb.Length > 0)
                            {
                                sb.Append("|");
                            }
                            sb.Append(analog.Name);
                            sb.Append(",");
                            sb.Append(analog.Enable);
                            // The limit is dropped both when it is null and when its ToString is
                            // empty, so a value that prints as empty is treated like a missing
                            // one.
                            if (analog.LimitValue!=null && !string.IsNullOrEmpty(analog.LimitValue.ToString()))
                            {
                                sb.Append(",");
                                sb.Append(analog.LimitValue.ToString());
                            }
                            if (analog.Description!=null && !string.IsNullOrEmpty(analog.Description))
                            {
                                sb.Append(",");
                                sb.Append(analog.Description);
                            }
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Uses the same layout as the condition summary, with the deviation value placed after the
        /// limit; D1 with limit 10, deviation 2 and no description gives "D1,True,10,2".
        /// </summary>
        private static string GetAnalogDeviationStr(AnalogDeviationDatagridViewModel rule)
        {
            StringBuilder sb = new StringBuilder();
            if (rule != null)
            {
                if (rule.ChildViewModels?.Count > 0)
                {
                    foreach (BaseViewModel child in rule.ChildViewModels)
                    {
                        AnalogDeviationViewModel analog = child as AnalogDeviationViewModel;
                        if (analog != null && analog.Enable == true)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append("|");
                            }
                            sb.Append(analog.Name);
                            sb.Append(",");
                            sb.Append(analog.Enable);
                            if (analog.LimitValue!=null && !string.IsNullOrEmpty(analog.LimitValue.ToString()))
                            {
                                sb.Append(",");
                                sb.Append(analog.LimitValue.ToString());
                            }
                            if (analog.DeviationValue!=null && !string.IsNullOrEmpty(analog.DeviationValue.ToString()))
                            {
                                sb.Append(",");
                                sb.Append(analog.DeviationValue.ToString());
                            }
                            if (analog.Description!=null && !string.IsNullOrEmpty(analog.Description))
                            {
                                sb.Append(",");
                                sb.Append(analog.Description);
                            }
                        }
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats one limit as Name, then the limit value when it prints non-empty, then the
        /// CalculationType name, which is always written, then the description when present. For
        /// example, name H, limit 80 and type GT give "H,80,GT". A null or disabled item gives an
        /// empty string.
        /// </summary>
        private static string GetAnalogLimitStr(AnalogLimitViewModel ruleItem)
        {
            StringBuilder sb = new StringBuilder();
            if (ruleItem != null && ruleItem.Enable == true)
            {
                if (sb.Length > 0)
                {
                    sb.Append("|");
                }
                sb.Append(ruleItem.Name);
                if (ruleItem.LimitValue!=null && !string.IsNullOrEmpty(ruleItem.LimitValue.ToString()))
                {
                    sb.Append(",");
                    sb.Append(ruleItem.LimitValue.ToString());
                }
                sb.Append(",");
                sb.Append(ruleItem.CalculationType.ToString());
                if (ruleItem.Description!=null && !string.IsNullOrEmpty(ruleItem.Description))
                {
                    sb.Append(",");
                    sb.Append(ruleItem.Description);
                }               
            }
            return sb.ToString();
        }

        /// <summary>
        /// Takes the open preset if it is enabled, otherwise the close preset if it is enabled,
        /// otherwise the change preset whatever its Enable flag. It then writes that preset's name,
        /// Enable flag and, when non-empty, its description.
        /// </summary>
        private static string GetDigitalPresetStr(DigitalPresetViewModel rule)
        {
            StringBuilder sb = new StringBuilder();
            if (rule != null)
            {
                DigitalPresetBaseViewModel viewmodel;
                if (rule.OPenDigitalPresetViewModel.Enable)
                {
                    viewmodel = rule.OPenDigitalPresetViewModel;
                }
                else if (rule.CloseDigitalPresetViewModel.Enable)
                {
                    viewmodel = rule.CloseDigitalPresetViewModel;
                }
                else
                {
                    viewmodel = rule.ChangeDigitalPresetViewModel;
                }
                if (viewmodel != null)
                {
                    sb.Append(viewmodel.Name);
                    sb.Append(",");
                    sb.Append(viewmodel.Enable);
                    sb.Append(",");
                    if (!string.IsNullOrEmpty(viewmodel.Description))
                    {
                        sb.Append(",");
                        sb.Append(viewmodel.Description);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Enabled string presets are written as Name plus the optional limit value and
        /// description, with no Enable field, and joined by "|"; S1 with limit "abc" and no
        /// description gives "S1,abc".
        /// </summary>
        private static string GetStringPreset(StringPresetDataGridViewModel rule)
        {
            StringBuilder sb = new StringBuilder();
            if (rule != null)
            {
                if (rule.ChildViewModels?.Count > 0)
                {
                    foreach (BaseViewModel child in rule.ChildViewModels)
                    {
                        StringPresetViewModel analog = child as StringPresetViewModel;
                        if (analog != null && analog.Enable == true)
                        {
                            if (sb.Length > 0)
                            {
                                sb.Append("|");
                            }
                            sb.Append(analog.Name);
                            if (analog.LimitValue != null && !string.IsNullOrEmpty(analog.LimitValue.ToString()))
                            {
                                sb.Append(",");
                                sb.Append(analog.LimitValue.ToString());
                            }
                            if (analog.Description != null && !string.IsNullOrEmpty(analog.Description))
                            {
                                sb.Append(",");
                                sb.Append(analog.Description);
                            }
                        }
                    }
                }
            }


            return sb.ToString();
        }
    }
}
