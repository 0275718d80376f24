/*
 * Generic base for rule items. It holds the configured LimitValue, the resolved threshold Value of
 * type T, the enable flag, alarm text and linked tags, and leaves Start, Stop and Check to
 * subclasses. Recheck is how an item whose threshold changed notifies its owning limit rule.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCheck.Helper;
using ZALVIRIO.SCADA.DataCheck.Interface;
using System;

namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
    [Serializable]
    public abstract class BaseRuleItem<T>:BaseObject,IRuleItem where T:IComparable
    {
        [JsonIgnore]
        internal DataCheckCommand _alarmCommand;

        /// <summary>
        /// 是否系统创建的RuleItem
        /// </summary>
        public bool IsSysRule { get; set; }

        [JsonIgnore]
        public ITag LinkTag { get; set; }

        [JsonIgnore]
        public ITag LowLimitLinkTag { get; set; }


        /// <summary>
        /// Not serialized; filled from LimitValue when the item starts.
        /// </summary>
        [JsonIgnore]
        internal T Value { get; set; }

        private object _limitValue;

        [Script("限值", VisibleLevel = VisibleLevel.DesignOnly)]
        [Reference("限值", false, ConvertType = typeof(DataCheckRefConverter))]
        public object LimitValue
        {
            get=>_limitValue;

            set
            {
                // Change notification fires only when the new value differs by object.Equals, so
                // setting the same value twice raises it once.
                if (!Equals(_limitValue, value))
                {
                    _limitValue = value;
                    OnPropertyChanged();
                }
            }
        }

        [Script("报警内容", VisibleLevel = VisibleLevel.DesignOnly)]
        public string AlarmContent { get; set; }

        [Script("是否启用",VisibleLevel = VisibleLevel.DesignOnly)]
        public bool Enable { get; set; }

        public abstract void Start();

        public abstract void Stop();

        protected string GetAlarmContent(string linkAlarmPath)
        {
            // A null AlarmContent becomes empty. Only the placeholder $description$, compared
            // trimmed and lower-cased, is replaced with the description of the project object at
            // linkAlarmPath; if no such object exists, the placeholder text itself is returned.
            string result = string.IsNullOrEmpty(AlarmContent) ? string.Empty: AlarmContent;
            if(result.ToLower().Trim()== "$description$" && ServerHostManager.GetServerHost().Project.Objects.ContainsKey(linkAlarmPath))
            {
                 result = ServerHostManager.GetServerHost().Project.Objects[linkAlarmPath].Description;
            }
            return result;
        }

        public abstract bool Check (object value, DataCheckItem item);

        public virtual void Recheck()
        {
            // Only an enabled item under an AnalogLimitRule has an effect; with any other parent
            // this call does nothing.
            if (!Enable || Parent == null)
                return;
            if (Parent is IDataCheckRule)
            {
                var rule = Parent as AnalogLimitRule;
                rule?.UpdataSectionWhenLimitChanged(this as AnalogCalculatorRuleItem);
            }
        }
    }
}
