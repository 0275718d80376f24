/*
 * Contract for an object whose children can be listed and whose proposed child names can be
 * checked.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Common.Collection
{
    /// <summary>
    /// 可按名称访问子对象的对象
    /// </summary>
    public interface IObjCollection : IBaseObject
    {
        List<IBaseObject> GetValues();

        bool IsUniqueName(string name, IObjCollection parent);
    }
}
