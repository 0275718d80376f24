/*
 * Contracts for tags: ITag holds a value with its type, an initial value, flags, quality and time
 * stamps and a change event; IRealTag adds a range, display digits and a unit.
 */
using System;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 变量
    /// </summary>
    public interface ITag : IBaseObject
    {
        object Value { get; set; }

        Type ValueType { get; }

        object InitValue { get; set; }

        bool IsSaveInitValue { get; set; }

        bool IsReadOnly { get; set; }

        bool IsSysTag { get; set; }

        string ExtendedDomain { get; set; }

        /// <summary>
        /// A 16-bit quality code kept alongside the value.
        /// </summary>
        ushort QualityStamp { get; set; }

        DateTime TimeStamp { get; set; }

        event EventHandler<TagChangedEventArgs> ValueChanged;
    }

    /// <summary>
    /// 数值变量
    /// </summary>
    public interface IRealTag : ITag
    {
        object MaxValue { get; set; }

        object MinValue { get; set; }

        byte Digits { get; set; }

        string Unit { get; set; }
    }
}
