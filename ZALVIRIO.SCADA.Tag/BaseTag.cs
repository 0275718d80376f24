/*
 * Declares the configuration and stamp properties shared by all tag kinds as plain
 * auto-properties. Only MinValue and MaxValue are virtual, so numeric tags can keep their bounds
 * in their own type; here those two keep whatever object is assigned.
 */
using System;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 变量基类：各类变量共有的配置；范围、小数位、单位、死区只对数值变量有意义
    /// </summary>
    public abstract class BaseTag : BaseObject
    {
        public object InitValue { get; set; }

        public bool IsSaveInitValue { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsSysTag { get; set; }

        public string ExtendedDomain { get; set; }

        public ushort QualityStamp { get; set; }

        public DateTime TimeStamp { get; set; }

        public virtual object MaxValue { get; set; }

        public virtual object MinValue { get; set; }

        public byte Digits { get; set; }

        public string Unit { get; set; }

        public double Deadband { get; set; }
    }
}
