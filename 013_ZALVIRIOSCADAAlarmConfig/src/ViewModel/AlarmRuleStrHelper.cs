/*
 * Builds the text form of an alarm point's rules from the editing view models.
 * TurnAlarmRulesToString is the entry point: it walks the rule list, keeps only rules whose
 * AlarmRuleType fits the given AlarmType, and hands each one to a private builder that returns its
 * own segment. Analog limit, condition, deviation and rate rules are kept for Analog, digital
 * preset for SingleBit, and string preset and string changed for TextDisplay. The builders share
 * no state; each starts a new StringBuilder and writes fields separated by commas, with "|"
 * between items of one rule. Optional fields such as limit, content and description are left out
 * when null or empty, so the number of fields per item varies.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel;
using IRuleItemViewModel = ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel.IRuleItemViewModel;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    /// <summary>
    /// Has only static methods and no fields, so callers use it without an instance and calls do
    /// not affect each other.
    /// </summary>
    public class AlarmRuleStrHelper
    {
        /// <summary>
        /// 生成报警规则
        /// </summary>
        /// <returns>string</returns>
        public static string TurnAlarmRulesToString(List<IRuleItemViewModel> rules, AlarmType alarmType)
        {
            // The alarm type is checked before the list. For AllInOne and StartStopConfig a null
            // list therefore still gives an empty string, not null.
            if (alarmType == AlarmType.AllInOne || alarmType == AlarmType.StartStopConfig)
            {
                return string.Empty;
            }
            StringBuilder sbRules = new StringBuilder();
            // For the other alarm types, a null list returns null while an empty list returns an
            // empty string, so callers see null only for a missing list.
            if (rules == null)
            {
                return null;
            }
            if (rules.Count > 0)
            {
                // Each rule is tested against every rule kind in turn, and the segments are
                // appended in the order of the list.
                foreach (var rule in rules)
                {
                    if (rule.AlarmRuleType == AlarmRuleType.AnalogLimit )
                    {
                        if (alarmType == AlarmType.Analog || alarmType == AlarmType.AllInOne)
                        {
                            AnalogLimitDatagridViewModel analogHiLoRule =
                                rule as AnalogLimitDatagridViewModel;

                            // The limit segment opens with the group's dead band and delay, each
                            // followed by a comma. With DeadBand 0.2 and DelayInterval 1S it
                            // starts "0.2,1S," before any child item.
                            sbRules.Append( analogHiLoRule.DeadBand);
                            sbRules.Append(",");
                            sbRules.Append(analogHiLoRule.DelayInterval);
                            sbRules.Append(",");
                            if (analogHiLoRule?.ChildViewModels?.Count > 0)
                            {
                                bool firstLimit = true;
                                foreach (var ruleItem in analogHiLoRule.ChildViewModels)
                                {
                                    AnalogLimitViewModel analogRule = ruleItem as AnalogLimitViewModel;

                                    if (analogRule != null && analogRule.Enable)
                                    {
                                        // firstLimit changes only when a child is actually
                                        // written. Children of another type therefore leave no
                                        // empty slot between separators.
                                        if (!firstLimit)
                                        {
                                            sbRules.Append("|");
                                        }
                                        firstLimit = false;
                                        // Example: an enabled child H with limit 200, calculation
                                        // type Limit, level 12, content and description set gives
                                        // H,200,Limit,12,content,desc. The two appends that follow
                                        // add ",True", because GetAnalogLimitStr writes no Enable
                                        // field of its own.
                                        string itemString = GetAnalogLimitStr(analogRule);
                                        sbRules.Append(itemString);
                                        sbRules.Append(",");
                                        // GetAnalogLimitStr always starts with an empty builder,
                                        // so the "|" between enabled children is written here.
                                        // Disabled children are skipped.
                                        sbRules.Append(analogRule.Enable);
                                    }
                                }
                            }
                        }
                    }

                    if (rule.AlarmRuleType == AlarmRuleType.AnalogCondition)
                    {
                        if (alarmType == AlarmType.Analog || alarmType == AlarmType.AllInOne)
                        {
                            // If the rule is not an AnalogConditionDataGridViewModel, the as-cast
                            // passes null and the builder returns an empty string, which the check
                            // below drops.
                            string planRuleStr = GetAnalogConditionStr(rule as AnalogConditionDataGridViewModel);
                            if (!string.IsNullOrEmpty(planRuleStr))
                            {
                                sbRules.Append(planRuleStr);
                            }
                        }
                    }

                    if (rule.AlarmRuleType == AlarmRuleType.AnalogDeviation)
                    {
                        if (alarmType == AlarmType.Analog || alarmType == AlarmType.AllInOne)
                        {
                            // Unlike the condition segment, the deviation segment carries its own
                            // dead band and delay header.
                            string hilorule =
                                GetAnalogDeviationStr(rule as AnalogDeviationDatagridViewModel);
                            if (!string.IsNullOrEmpty(hilorule))
                            {
                                sbRules.Append(hilorule);
                            }
                        }
                    }

                    if (rule.AlarmRuleType == AlarmRuleType.AnalogRate)
                    {
                        if (alarmType == AlarmType.Analog || alarmType == AlarmType.AllInOne)
                        {
                            // The whole rate view model is passed on, and its high and low parts
                            // are written by separate helpers.
                            string analogRateRuleStr =
                                GetAnalogRateStr(rule as AnalogRateViewModel);
                            if (!string.IsNullOrEmpty(analogRateRuleStr))
                            {
                                sbRules.Append(analogRateRuleStr);
                            }
                        }
                    }

                    //离散
                    if (rule.AlarmRuleType == AlarmRuleType.DigitalPreset)
                    {
                        if (alarmType == AlarmType.SingleBit || alarmType == AlarmType.AllInOne)
                        {
                            // A digital preset gives a single item, not a "|"-joined list, because
                            // GetDigitalPresetStr picks one of its three presets.
                            string planRuleStr = GetDigitalPresetStr(rule as DigitalPresetViewModel);
                            if (!string.IsNullOrEmpty(planRuleStr))
                            {
                                sbRules.Append(planRuleStr);
                            }
                        }
                    }

                    //字符串
                    if (rule.AlarmRuleType == AlarmRuleType.StringPreset)
                    {
                        if (alarmType == AlarmType.TextDisplay || alarmType == AlarmType.AllInOne)
                        {
                            // String presets are written only for TextDisplay, and their items
                            // carry no Enable field.
                            string planRuleStr = GetStringPreset(rule as StringPresetDataGridViewModel);
                            if (!string.IsNullOrEmpty(planRuleStr))
                            {
                                sbRules.Append(planRuleStr);
                            }
                        }
                    }

                    if (rule.AlarmRuleType == AlarmRuleType.StringChanged)
                    {
                        if (alarmType == AlarmType.TextDisplay || alarmType == AlarmType.AllInOne)
                        {
                            // The string-changed rule is written as a single item. Its Name and
                            // Enable are written whatever the Enable value is.
                            string planRuleStr = GetStringChanged(rule as StringChangedViewModel);
                            if (!string.IsNullOrEmpty(planRuleStr))
                            {
                                sbRules.Append(planRuleStr);
                            }
                        }
                    }
                }
            }
            // The result is empty when no rule matched the alarm type or every item inside the
            // matching rules was disabled.
            return sbRules.ToString();
        }

        /// <summary>
        /// Writes one item per enabled AnalogConditionViewModel child, joined by "|", as
        /// Name,Enable[,Limit],Level[,Content][,Description]. It returns an empty string for a null
        /// rule, a rule with no children, or a rule whose children are all disabled.
        /// </summary>
        private static string GetAnalogConditionStr(AnalogConditionDataGridViewModel rule)
        {
            StringBuilder sbRules = new StringBuilder();
            if (rule != null)
            {
                //遍历各rule
                if (rule?.ChildViewModels?.Count > 0)
                {
                    foreach (var ruleItem in rule.ChildViewModels)
                    {
                        AnalogConditionViewModel ruleItemViewModel = ruleItem as AnalogConditionViewModel;
                        if (ruleItemViewModel != null && ruleItemViewModel.Enable)
                        {
                            // The builder is empty only before the first item is written, so its
                            // length decides whether a "|" separator is needed.
                            if (sbRules.Length > 0)
                            {
                                sbRules.Append("|");
                            }
                            sbRules.Append(ruleItemViewModel.Name);
                            sbRules.Append(",");
                            sbRules.Append(ruleItemViewModel.Enable);

                            // The limit is written only when its text is non-empty. A missing
                            // limit drops the field instead of leaving an empty ",,".
                            if (ruleItemViewModel.LimitValue != null && !string.IsNullOrEmpty(ruleItemViewModel.LimitValue.ToString()))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.LimitValue.ToString());
                            }

                            sbRules.Append(",");
                            // AlarmLevel is always written, so each item has at least Name, Enable
                            // and Level. Example: enabled item HH with limit 90, level 2 and no
                            // content or description gives "HH,True,90,2".
                            sbRules.Append(ruleItemViewModel.AlarmLevel.ToString());

                            if (ruleItemViewModel.AlarmContent != null && !string.IsNullOrEmpty(ruleItemViewModel.AlarmContent))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.AlarmContent);
                            }

                            if(ruleItemViewModel.Description != null && !string.IsNullOrEmpty(ruleItemViewModel.Description))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.Description);
                            }
                        }
                    }
                }
            }

            // 注意格式
            // 2HH/HHH/H/L/LLL/LL|H/14,level,content,desc|HHH/14,level,content,desc

            return sbRules.ToString();
        }

        /// <summary>
        /// Writes the group's DeadBand and DelayInterval once, then one item per enabled
        /// AnalogDeviationViewModel child as
        /// Name,Enable[,Limit][,Deviation],Level[,Content][,Description].
        /// </summary>
        private static string GetAnalogDeviationStr(AnalogDeviationDatagridViewModel rule)
        {
            StringBuilder sbRules = new StringBuilder();

            // 格式如下: 0.2,2S,deviation,100,10,leval,content, desc | deviation,50,30,leval

            if (rule != null)
            {
                // The header needs at least one child. A group with children that are all disabled
                // still gives the header alone, while a group with no children gives an empty
                // string.
                if (rule?.ChildViewModels?.Count > 0)
                {
                    sbRules.Append(rule.DeadBand);
                    sbRules.Append(",");
                    sbRules.Append(rule.DelayInterval);
                    sbRules.Append(",");
                    //遍历各rule
                    foreach (var ruleItem in rule.ChildViewModels)
                    {
                        AnalogDeviationViewModel ruleItemViewModel = ruleItem as AnalogDeviationViewModel;
                        if (ruleItemViewModel!= null && ruleItemViewModel.Enable)
                        {
                            if (sbRules.Length > 0)
                            {
                                sbRules.Append("|");
                            }
                            sbRules.Append(ruleItemViewModel.Name);
                            sbRules.Append(",");
                            sbRules.Append(ruleItemViewModel.Enable);

                            if (ruleItemViewModel.LimitValue != null && !string.IsNullOrEmpty(ruleItemViewModel.LimitValue.ToString()))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.LimitValue.ToString());
                            }
                            
                            // The deviation value is optional in the same way as the limit. When
                            // the limit is missing but the deviation is set, the deviation takes
                            // the limit's place in the field order.
                            if (ruleItemViewModel.DeviationValue != null && !string.IsNullOrEmpty(ruleItemViewModel.DeviationValue.ToString()))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.DeviationValue.ToString());
                            }

                            sbRules.Append(",");
                            sbRules.Append(ruleItemViewModel.AlarmLevel.ToString());

                            if (ruleItemViewModel.AlarmContent != null && !string.IsNullOrEmpty(ruleItemViewModel.AlarmContent))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.AlarmContent);
                            }

                            if (ruleItemViewModel.Description != null && !string.IsNullOrEmpty(ruleItemViewModel.Description))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.Description);
                            }
                        }
                    }
                }
            }

            return sbRules.ToString();
        }

        /// <summary>
        /// Builds one limit item as Name[,Limit],CalculationType,Level[,Content][,Description]. It
        /// returns an empty string for a null or disabled item.
        /// </summary>
        private static string GetAnalogLimitStr(AnalogLimitViewModel ruleItem)
        {
            StringBuilder sbRules = new StringBuilder();
            // 格式如下： H,12,Limit,200,H1报警产生,12
            if (ruleItem != null && ruleItem.Enable)
            {
                if (sbRules.Length > 0)
                {
                    sbRules.Append("|");
                }
                sbRules.Append(ruleItem.Name);

                if (ruleItem.LimitValue != null && !string.IsNullOrEmpty(ruleItem.LimitValue.ToString()))
                {
                    sbRules.Append(",");
                    sbRules.Append(ruleItem.LimitValue.ToString());
                    
                }

                sbRules.Append(",");
                sbRules.Append(ruleItem.CalculationType.ToString());

                sbRules.Append(",");
                sbRules.Append(ruleItem.AlarmLevel.ToString());

                if (ruleItem.AlarmContent != null && !string.IsNullOrEmpty(ruleItem.AlarmContent))
                {
                    sbRules.Append(",");
                    sbRules.Append(ruleItem.AlarmContent);
                }

                if (ruleItem.Description != null && !string.IsNullOrEmpty(ruleItem.Description))
                {
                    sbRules.Append(",");
                    sbRules.Append(ruleItem.Description);
                }
            }

            return sbRules.ToString();
        }

        /// <summary>
        /// Joins the high-rate item and then the low-rate item. Nothing is written unless both sub
        /// view models exist.
        /// </summary>
        private static string GetAnalogRateStr(AnalogRateViewModel rule)
        {
            StringBuilder sbRules = new StringBuilder();

            //  格式如下: =,0.2,1S,单方向:1
            if(rule != null)
            {
                AnalogRateHiViewModel rateHi = rule.AnalogRateHiViewModel;
                AnalogRateLowViewModel rateLow = rule.AnalogRateLowViewModel;
                // If either part is null, the result is empty even when the other part is enabled.
                if (rateHi != null && rateLow != null)
                {
                    // Each part is written only when its own Enable is set. With only the low part
                    // enabled, the result holds just the low item.
                    if (rateHi.Enable)
                    {
                        // 格式如下： HHR>>,true,0.2,1S,单方向:1
                        sbRules.Append(GetRateOfChangeRuleItem(rateHi));
                    }

                    if (rateLow.Enable)
                    {
                        // 格式如下： HHR=,true,0.2,1S,单方向:1
                        sbRules.Append(GetRateOfChangeLowRuleItem(rateLow));
                    }
                }
            }
            return sbRules.ToString();
        }

        /// <summary>
        /// Field order is
        /// Name,Enable,Rate[,单方向:type][,Limit],Level[,Content][,Description].
        /// </summary>
        private static string GetRateOfChangeRuleItem(AnalogRateHiViewModel ruleItem)
        {
            // The caller has already checked that ruleItem is not null and is enabled.
            StringBuilder sbRules = new StringBuilder();
         
            // 格式如下： HHR>>,true,0.2,1S,单方向:1
            sbRules.Append(ruleItem.Name);
            sbRules.Append(",");
            sbRules.Append(ruleItem.Enable);
            sbRules.Append(",");
            sbRules.Append(ruleItem.RateOfChange.ToString());
            // The one-way marker goes between the rate and the limit only when IsOneWay is set, so
            // the later fields sit one place further right when it is present.
            if (ruleItem.IsOneWay)
            {
                sbRules.Append(",单方向:");
                sbRules.Append(ruleItem.RateOneWayType.ToString());
            }
           

            if(ruleItem.LimitValue!= null && !string.IsNullOrEmpty(ruleItem.LimitValue.ToString()))
            {
                sbRules.Append(",");
                sbRules.Append(ruleItem.LimitValue.ToString());
            }

            sbRules.Append(",");
            sbRules.Append(ruleItem.AlarmLevel.ToString());

            if (ruleItem.AlarmContent != null && !string.IsNullOrEmpty(ruleItem.AlarmContent))
            {
                sbRules.Append(",");
                sbRules.Append(ruleItem.AlarmContent);
            }

            if (ruleItem.Description != null && !string.IsNullOrEmpty(ruleItem.Description))
            {
                sbRules.Append(",");
                sbRules.Append(ruleItem.Description);
            }

            return sbRules.ToString();
        }

        /// <summary>
        /// The low item puts Name before Enable, as the high item does. It also always
        /// writes NoChangeLimitValue and ROCUnitType, so the two rate items differ in
        /// field count.
        /// </summary>
        private static string GetRateOfChangeLowRuleItem(AnalogRateLowViewModel ruleItem1)
        {
            // Called only after GetAnalogRateStr has checked that ruleItem1 is not null and is
            // enabled.
            StringBuilder sbRulesLow = new StringBuilder();
            // 格式如下： HHR=,true,0.2,1S,单方向:1
            // 开关 名称，是否开启，变化率，限值，无变化限值，单位，级别，内容，描述
            sbRulesLow.Append(ruleItem1.Name);
            sbRulesLow.Append(",");
            sbRulesLow.Append(ruleItem1.Enable);
            sbRulesLow.Append(",");
            sbRulesLow.Append(ruleItem1.RateOfChange.ToString());
            if (ruleItem1.IsOneWay)
            {
                sbRulesLow.Append(",单方向:");
                sbRulesLow.Append(ruleItem1.RateOneWayType.ToString());
            }


            if (ruleItem1.LimitValue != null && !string.IsNullOrEmpty(ruleItem1.LimitValue.ToString()))
            {
                sbRulesLow.Append(",");
                sbRulesLow.Append(ruleItem1.LimitValue.ToString());
            }

            // NoChangeLimitValue and ROCUnitType come between the limit and the level. Example:
            // name L, rate 0.2, not one-way, limit 10, no-change limit 5 and level 3 gives
            // "L,True,0.2,10,5," then the unit text, then ",3".
            sbRulesLow.Append(",");
            sbRulesLow.Append(ruleItem1.NoChangeLimitValue.ToString());

            sbRulesLow.Append(",");
            sbRulesLow.Append(ruleItem1.ROCUnitType.ToString());

            sbRulesLow.Append(",");
            sbRulesLow.Append(ruleItem1.AlarmLevel.ToString());

            if (ruleItem1.AlarmContent != null && !string.IsNullOrEmpty(ruleItem1.AlarmContent))
            {
                sbRulesLow.Append(",");
                sbRulesLow.Append(ruleItem1.AlarmContent);
            }

            if (ruleItem1.Description != null && !string.IsNullOrEmpty(ruleItem1.Description))
            {
                sbRulesLow.Append(",");
                sbRulesLow.Append(ruleItem1.Description);
            }

            return sbRulesLow.ToString();
        }

        /// <summary>
        /// 数字量获取规则表达式
        /// </summary>
        private static string GetDigitalPresetStr(DigitalPresetViewModel rule)
        {
            var sbRules = new StringBuilder();
            if (rule != null)
            {
                // 格式：true,False,1
                DigitalPresetBaseViewModel ruleItemViewModel = null;
                // A missing Open or Close view model counts as not enabled.
                if (rule.OPenDigitalPresetViewModel?.Enable == true)
                {
                    // Only one of the three presets is written. Open takes precedence over Close,
                    // and Close over Change.
                    ruleItemViewModel = rule.OPenDigitalPresetViewModel;
                }
                else if (rule.CloseDigitalPresetViewModel?.Enable == true)
                {
                    ruleItemViewModel = rule.CloseDigitalPresetViewModel;
                }
                else
                {
                    // Change is the fallback and is picked without checking its own Enable, so the
                    // written Enable field can read False.
                    ruleItemViewModel = rule.ChangeDigitalPresetViewModel;
                }

                // When neither Open nor Close is enabled and Change is null, the result is an
                // empty string.
                if (ruleItemViewModel != null)
                {
                    sbRules.Append(ruleItemViewModel.Name);
                    sbRules.Append(",");
                    sbRules.Append(ruleItemViewModel.Enable);

                    sbRules.Append(",");
                    sbRules.Append(ruleItemViewModel.AlarmLevel);

                    // IsNullOrEmpty alone covers null here too, so content and description are
                    // skipped when null or empty, as in the other builders.
                    if (!string.IsNullOrEmpty(ruleItemViewModel.AlarmContent))
                    {
                        sbRules.Append(",");
                        sbRules.Append(ruleItemViewModel.AlarmContent);
                    }

                    if (!string.IsNullOrEmpty(ruleItemViewModel.Description))
                    {
                        sbRules.Append(",");
                        sbRules.Append(ruleItemViewModel.Description);
                    }
                }
            }
            return sbRules.ToString();
        }

        /// <summary>
        /// Uses the limit item's layout without CalculationType and without an Enable field:
        /// Name[,Limit],Level[,Content][,Description]. Items are written only for enabled
        /// StringPresetViewModel children and are joined by "|".
        /// </summary>
        private static string GetStringPreset(StringPresetDataGridViewModel rule)
        {
            StringBuilder sbRules = new StringBuilder();
            if (rule != null)
            {
                //遍历各rule
                if (rule?.ChildViewModels?.Count > 0)
                {
                    foreach (var ruleItem in rule.ChildViewModels)
                    {
                        StringPresetViewModel ruleItemViewModel = ruleItem as StringPresetViewModel;
                        if (ruleItemViewModel != null && ruleItemViewModel.Enable)
                        {
                            // As in the condition builder, the separator is added only after
                            // something has been written.
                            if (sbRules.Length > 0)
                            {
                                sbRules.Append("|");
                            }
                            sbRules.Append(ruleItemViewModel.Name);

                            if (ruleItemViewModel.LimitValue != null && !string.IsNullOrEmpty(ruleItemViewModel.LimitValue.ToString()))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.LimitValue.ToString());
                            }

                            sbRules.Append(",");
                            sbRules.Append(ruleItemViewModel.AlarmLevel.ToString());

                            if (ruleItemViewModel.AlarmContent != null && !string.IsNullOrEmpty(ruleItemViewModel.AlarmContent))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.AlarmContent);
                            }

                            if (ruleItemViewModel.Description != null && !string.IsNullOrEmpty(ruleItemViewModel.Description))
                            {
                                sbRules.Append(",");
                                sbRules.Append(ruleItemViewModel.Description);
                            }

                        }
                    }
                }
            }

            return sbRules.ToString();
        }

        /// <summary>
        /// A disabled rule still gives "Name,False". Level, content and description are added only
        /// when the rule is enabled.
        /// </summary>
        private static string GetStringChanged(StringChangedViewModel rule)
        {
            StringBuilder sbRules = new StringBuilder();
            sbRules.Append(rule.Name);
            sbRules.Append(",");
            sbRules.Append(rule.Enable);

            if (rule != null && rule.Enable)
            {
                sbRules.Append(",");
                sbRules.Append(rule.AlarmLevel.ToString());

                if (rule.AlarmContent != null && !string.IsNullOrEmpty(rule.AlarmContent))
                {
                    sbRules.Append(",");
                    sbRules.Append(rule.AlarmContent);
                }

                if (rule.Description != null && !string.IsNullOrEmpty(rule.Description))
                {
                    sbRules.Append(",");
                    sbRules.Append(rule.Description);
                }
            }

            return sbRules.ToString();
        }


    }
}
