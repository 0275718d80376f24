using System;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Recipe
{
    /// <summary>
    /// 配方记录：按成分顺序的一组值
    /// </summary>
    public class Record : BaseObject, IDisposable
    {
        /// <summary>
        /// 值，第 i 个属于第 i 个成分
        /// </summary>
        public object[] Values { get; set; }

        public void Dispose()
        {
            Values = null;
        }
    }
}
