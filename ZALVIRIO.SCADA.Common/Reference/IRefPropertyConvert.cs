/*
 * Contracts for reference properties: one reads out each reference a property holds, and the other
 * writes new paths back, keyed by reference.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Common.Reference
{
    /// <summary>
    /// 从引用属性中取出各处引用
    /// </summary>
    public interface IRefPropertyConvert
    {
        List<RefValue> GetRefValues(RefProperty refProperty);
    }

    /// <summary>
    /// 把改名后的引用写回属性
    /// </summary>
    public interface IRefPropertyWriteConvert
    {
        bool Write(Dictionary<RefValue, string> keyValuePairs);
    }
}
