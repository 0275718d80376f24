/*
 * Common base for the alarm rules: it owns the named collection of child rule items. By default it
 * starts the enabled children, stops all of them and reports an alarm when any enabled child's
 * Check passes. Subclasses supply RuleType and can replace Start, Stop and Check.
 */
using System;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCheck.Interface;

namespace ZALVIRIO.SCADA.DataCheck.Rules
{
    [Serializable]
    public abstract class BaseAlarmRule : BaseObjCollection<IRuleItem>, IDataCheckRule
    {
        private ObjectCollection<IDataCheckRule, IRuleItem> _ChildRules;

        /// <summary>
        /// 子项集合
        /// </summary>
        public ObjectCollection<IDataCheckRule, IRuleItem> ChildRules 
        {
            // Created on first read with this rule as owner, so a rule that was never given a
            // collection still has an empty one.
            get => _ChildRules ?? (_ChildRules = new ObjectCollection<IDataCheckRule, IRuleItem>(this));

            set => _ChildRules = value;
        }

        [JsonIgnore]
        public abstract RuleType RuleType { get; }

        /// <summary>
        /// 启动
        /// </summary>
        public virtual void Start()
        {
            foreach (IRuleItem ruleItem in ChildRules)
            {
                if (!ruleItem.Enable)
                    continue;
                ruleItem.Start();
            }
        }
        /// <summary>
        /// 停止
        /// </summary>
        public virtual void Stop()
        {
            // Stops every child, enabled or not, so an item switched off after Start is still
            // stopped.
            foreach (IRuleItem ruleItem in ChildRules)
            {
                ruleItem.Stop();
            }
        }
        /// <summary>
        /// 检测
        /// </summary>
        /// <param name="value"></param>
        /// <param name="alarm"></param>
        /// <returns></returns>
        public virtual bool Check(object value, DataCheckItem alarm)
        {
            bool flag = false;
            // All enabled children are evaluated even after one passes, so each child's Check runs
            // on every call.
            foreach(IRuleItem item in ChildRules)
            {
                if (!item.Enable)
                    continue;
                if (item.Check(value, alarm))
                    flag = true;
            }
            return flag;
        }

        /// <summary>
        /// 子项变更
        /// </summary>
        public void ChildLimitChanged()
        {
        }
        public virtual IDataCheckRule CloneRule()
        {
            return null;
        }
    }
}
