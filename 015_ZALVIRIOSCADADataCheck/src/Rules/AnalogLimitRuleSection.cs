/*
 * Keeps the upper and lower thresholds of an analog limit rule in two sorted lists and decides,
 * for each checked point, which threshold is currently active. Morethan items are kept ascending
 * and all other items are kept descending, with the Min and Max fields mirroring the list ends.
 * Check first re-tests the item cached for the point's FullName and rescans the lists only when
 * that fails. It reports true when every direction that has an enabled template item has an active
 * entry. Items are registered at rule start and re-sorted when a linked limit tag changes.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.DataCheck.Rules
{
    public class AnalogLimitRuleSection:IDisposable
    {
        /// <summary>
        /// Ascending by Value: MinMore is the first entry and MaxMore the last.
        /// </summary>
        internal List<AnalogCalculatorRuleItem> MorethanList { get; set; } = new List<AnalogCalculatorRuleItem>();

        /// <summary>
        /// Descending by Value: MaxLess is the first entry and MinLess the last.
        /// </summary>
        internal List<AnalogCalculatorRuleItem> LessthanList { get; set; } = new List<AnalogCalculatorRuleItem>();

        /// <summary>
        /// Lock object taken only by UpdataWhenLimitChanged.
        /// </summary>
        private object obj = new object();

        internal double MinLess { get; set; }

        internal double MaxLess { get; set; }

        internal double MinMore { get; set; }

        internal double MaxMore { get; set; }

        /// <summary>
        /// Active items keyed by a check item's FullName; an entry means that point's value last
        /// met this threshold.
        /// </summary>
        private Dictionary<string, AnalogCalculatorRuleItem> _currentMoreRuleItem;

        private Dictionary<string, AnalogCalculatorRuleItem> _currentLessRuleItem;

        internal Dictionary<string, AnalogCalculatorRuleItem> CurrentMoreRuleItem => _currentMoreRuleItem ??
                    (_currentMoreRuleItem = new Dictionary<string, AnalogCalculatorRuleItem>());

        internal Dictionary<string, AnalogCalculatorRuleItem> CurrentLessRuleItem => _currentLessRuleItem ??
                    (_currentLessRuleItem = new Dictionary<string, AnalogCalculatorRuleItem>());

        internal void RegisterRuleItem(AnalogCalculatorRuleItem item)
        {
            // Every CalculationType other than Morethan goes to the lower-limit list.
            if (item.CalculationType == CalculationType.Morethan)
            {
                if (MorethanList.Count == 0)
                {
                    MorethanList.Add(item);
                    MaxMore = item.Value;
                    MinMore = item.Value;
                    return;
                }
                if (item.Value >= MaxMore )
                {
                     MorethanList.Add(item);
                     MaxMore = item.Value;
                     return;
                }
                if (item.Value <= MinMore)
                {
                    MorethanList.Insert(0, item);
                    MinMore = item.Value;
                    return;
                }
                // Middle case: the item goes before the first entry with a greater Value. With
                // [10, 20, 30] and a new 25, the scan stops at 30 (index 2), giving [10, 20, 25,
                // 30]; the ends don't change, so Min and Max stay as they are.
                int index = 0;
                for (int i = 0; i < MorethanList.Count; i++)
                {
                    if (item.Value >= MorethanList[i].Value) continue;
                    index = i;
                    break;
                }
                MorethanList.Insert(index, item);

                return;
            }
            else
            {
                if (LessthanList.Count == 0)
                {
                    LessthanList.Add(item);
                    MaxLess = item.Value;
                    MinLess = item.Value;
                    return;
                }
                if (item.Value >= MaxLess)
                {
                    LessthanList.Insert(0, item);
                    MaxLess = item.Value;
                    return;
                }
                if (item.Value <= MinLess)
                {
                    LessthanList.Add(item);
                    MinLess = item.Value;
                    return;
                }
                // Middle case for the descending list: the item goes before the first entry whose
                // Value is not greater than its own. With [30, 20, 10] and a new 15, entries 30
                // and 20 are skipped and the item goes in at index 2, giving [30, 20, 15, 10].
                int index = 0;
                for (int i = 0; i < LessthanList.Count; i++)
                {
                    if (item.Value < LessthanList[i].Value) continue;
                    index = i;
                    break;
                }
                LessthanList.Insert(index, item);

            }
        }

        /// <summary>
        /// Disabled items are ignored, and an item not yet in its list is simply registered.
        /// </summary>
        internal void UpdataWhenLimitChanged(AnalogCalculatorRuleItem item)
        {
            if (!item.Enable)
                return;
            lock (obj)
            {
                if (item.CalculationType == CalculationType.Morethan)
                {
                    // Removes the item and registers it again so it lands at the right place for
                    // its new Value. The min and max fields are recomputed from the remaining items
                    // when an item is removed.
                    if(MorethanList.Contains(item))
                    {
                        MorethanList.Remove(item);
                        if (MorethanList.Count > 0)
                        {
                            MinMore = MorethanList[0].Value;
                            MaxMore = MorethanList[MorethanList.Count - 1].Value;
                        }
                    }
                    // If the removal emptied the list, the stale Min and Max don't matter, because
                    // RegisterRuleItem's empty-list path sets both.
                    RegisterRuleItem(item);
                }
                else
                {
                    if (LessthanList.Contains(item))
                    {
                        LessthanList.Remove(item);
                        if (LessthanList.Count > 0)
                        {
                            // The list is descending, so its ends are read the other way round
                            // from the Morethan branch.
                            MaxLess = LessthanList[0].Value;
                            MinLess = LessthanList[LessthanList.Count - 1].Value;
                        }
                    }
                    RegisterRuleItem(item);
                }

            }
        }

        /// <summary>
        /// For an upper threshold the band ends at the next higher threshold, or at double.MaxValue
        /// for the highest one: with [10, 20, 30], item 20 gives 30 and item 30 gives MaxValue. For
        /// a lower threshold it is the item's Value plus the dead band, so 5 with a dead band of
        /// 0.5 gives 5.5.
        /// </summary>
        internal double GetMaxLimitValue(AnalogCalculatorRuleItem item, double deadBand)
        {
            if(item.CalculationType==CalculationType.Morethan)
            {
                int index = MorethanList.IndexOf(item) + 1;
                if (item.Value == MaxMore)
                    return double.MaxValue;
                return MorethanList[index].Value;
            }
            return item.Value + deadBand;
        }

        /// <summary>
        /// Mirror of GetMaxLimitValue. An upper threshold's band starts at its Value minus the dead
        /// band. A lower threshold's band ends at the next lower threshold in the descending list,
        /// or at double.MinValue for the lowest: with [30, 20, 10], item 20 gives 10.
        /// </summary>
        internal double GetMinLimitValue(AnalogCalculatorRuleItem item, double deadBand)
        {
            if (item.CalculationType == CalculationType.Morethan)
            {
                return item.Value-deadBand;
            }
            int index = LessthanList.IndexOf(item) + 1;
            if (item.Value == MinLess)
                return double.MinValue;
            return LessthanList[index].Value;
        }

        internal bool Check(object value, DataCheckItem dataCheckitem)
        {
            bool isMoreEnable = false;
            bool isLessEnable = false;
            //如果上次触发了大于限值 检测当前值是否还满足 上次条件
            if (CurrentMoreRuleItem.ContainsKey(dataCheckitem.FullName))
            {
                //如果满足直接返回 否则移除 从列表中重新计算
                if(CurrentMoreRuleItem[dataCheckitem.FullName].Check(value,dataCheckitem))
                {
                    // While a cached item still passes, the lists are not rescanned, so that item
                    // stays active for the point.
                    isMoreEnable = true;
                }
                else
                {
                    CurrentMoreRuleItem.Remove(dataCheckitem.FullName);
                }
            }
            //如果上次触发了小于限值 检测当前值是否还满足 上次条件
            if (CurrentLessRuleItem.ContainsKey(dataCheckitem.FullName))
            {
                //如果满足直接返回 否则移除 从列表中重新计算
                if (CurrentLessRuleItem[dataCheckitem.FullName].Check(value, dataCheckitem))
                {
                    isLessEnable = true;
                }
                else
                {
                    CurrentLessRuleItem.Remove(dataCheckitem.FullName);
                }
            }
            //如果大于限值规则不满足 
            if (!isMoreEnable)
            {
                CheckMore(value, dataCheckitem);
            }
            //如果小于限值的规则不满足
            if (!isLessEnable)
            {
                CheckLess(value, dataCheckitem);
            }
            //判断是否所有条件满足
            IDataCheckRule limitrule = dataCheckitem.TemplateRules.Where(m => m.RuleType == RuleType.AnalogLimit).FirstOrDefault();
            if (limitrule == null)
                return false;
            List<IRuleItem> rulelist = limitrule.ChildRules.Values.ToList();
            if (!rulelist.Any())
                return false;

            IRuleItem listMore = rulelist.Where(m=> m.Enable && (m as AnalogCalculatorRuleItem).CalculationType == CalculationType.Morethan).FirstOrDefault();
            IRuleItem listLess = rulelist.Where(m => m.Enable && (m as AnalogCalculatorRuleItem).CalculationType == CalculationType.Lessthan).FirstOrDefault();
            return ( listMore==null||CurrentMoreRuleItem.ContainsKey(dataCheckitem.FullName))&& (listLess == null || CurrentLessRuleItem.ContainsKey(dataCheckitem.FullName));
        }

        /// <summary>
        /// Scans from the highest threshold down, so the first match is the highest one the value
        /// reaches: with [10, 20, 30] and 25, 30 is skipped and 20 becomes active. If that item's
        /// own Check fails the scan stops and nothing is cached. An empty list, a value below
        /// MinMore or a failed conversion leaves the cache untouched, and conversion errors are
        /// only logged.
        /// </summary>
        private void CheckMore(object value, DataCheckItem dataCheckItem)
        {
            try
            {
                if (MorethanList.Count > 0)
                {
                    double val = Convert.ToDouble(value);
                    if (val >= MinMore)
                    {
                        for (int i = MorethanList.Count - 1; i >= 0; i--)
                        {
                            if (val >= MorethanList[i].Value)
                            {
                                if (!MorethanList[i].Check(value, dataCheckItem))
                                    break;
                                if (CurrentMoreRuleItem.ContainsKey(dataCheckItem.FullName))
                                {
                                    CurrentMoreRuleItem[dataCheckItem.FullName] = MorethanList[i];
                                }
                                else
                                {
                                    CurrentMoreRuleItem.Add(dataCheckItem.FullName, MorethanList[i]);
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Logger.WarnException(e);
            }
        }

        /// <summary>
        /// Same scan for lower thresholds. It walks the descending list from its lowest entry
        /// upward, so the first match is the lowest threshold the value is at or below: with [30,
        /// 20, 10] and 15, 10 is skipped and 20 becomes active.
        /// </summary>
        private void CheckLess(object value,DataCheckItem alarm)
        {
            try
            {
                if (LessthanList.Count > 0)
                {
                    double val = Convert.ToDouble(value);
                    if (val <= MaxLess)
                    {
                        for (int i = LessthanList.Count - 1; i >= 0; i--)
                        {
                            if (val <= LessthanList[i].Value)
                            {
                                if (!LessthanList[i].Check(value, alarm))
                                    break;
                                if (CurrentLessRuleItem.ContainsKey(alarm.FullName))
                                {
                                    CurrentLessRuleItem[alarm.FullName] = LessthanList[i];
                                }
                                else
                                {
                                    CurrentLessRuleItem.Add(alarm.FullName, LessthanList[i]);
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.WarnException(e);
            }

        }

        /// <summary>
        /// Min and Max keep their old values here; the next registration resets them through the
        /// empty-list path, so the instance stays usable.
        /// </summary>
        public void Dispose()
        {
            MorethanList.Clear();
            LessthanList.Clear();
            CurrentMoreRuleItem.Clear();
            CurrentLessRuleItem.Clear();
        }
    }
}
