using System;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Helper;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Common.Script;
using DataCheckItems = ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;

namespace ZALVIRIO.SCADA.Alarm.Rules.RuleItems
{
    /// <summary>
    /// Common fields of the alarm items. An item of a kind the data check also knows is evaluated
    /// by a data check item of that kind (Checker), created on Start from this item's settings:
    /// limits given as "IO..."/"Tag..." paths follow their tag, and a limit that does not resolve
    /// leaves the item without a checker, so it never raises.
    /// </summary>
    [Serializable]
    public abstract class BaseRuleItem<T> : BaseObject, IAlarmRuleItem where T : IComparable
    {
        private object _limitValue;

        public bool IsSysRule { get; set; }

        [Script("限值", VisibleLevel = VisibleLevel.DesignOnly)]
        [Reference("限值", false, ConvertType = typeof(AlarmRefConverter))]
        public object LimitValue
        {
            get => _limitValue;
            set
            {
                if (!Equals(_limitValue, value))
                {
                    _limitValue = value;
                    OnPropertyChanged();
                }
            }
        }

        [Script("报警内容", VisibleLevel = VisibleLevel.DesignOnly)]
        public string AlarmContent { get; set; }

        [Script("是否启用", VisibleLevel = VisibleLevel.DesignOnly)]
        public bool Enable { get; set; }

        [Script("级别", VisibleLevel = VisibleLevel.DesignOnly)]
        public AlarmLevel AlarmLevel { get; set; }

        [JsonIgnore]
        protected DataCheckItems.BaseRuleItem<T> Checker { get; private set; }

        /// <summary>
        /// The data check item that evaluates this item; null for kinds only alarms have.
        /// </summary>
        protected virtual DataCheckItems.BaseRuleItem<T> CreateChecker()
        {
            return null;
        }

        public virtual void Start()
        {
            Stop();
            var checker = CreateChecker();
            if (checker == null)
            {
                return;
            }
            checker.Name = Name;
            checker.Enable = true;
            checker.Start();
            // The data check item switches itself off when its limit does not resolve.
            Checker = checker.Enable ? checker : null;
        }

        public virtual void Stop()
        {
            Checker?.Stop();
            Checker = null;
        }

        public abstract bool Check(object value, AlarmItem alarm);

        /// <summary>
        /// The data check item's verdict on the value; false without a checker.
        /// </summary>
        protected bool Checks(object value)
        {
            return Checker != null && Checker.Check(value, null);
        }

        internal static bool TryGetNumber(object value, out double number)
        {
            return double.TryParse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number);
        }
    }
}
