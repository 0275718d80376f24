using ZALVIRIO.SCADA.Common.Object;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    /// <summary>
    /// 具有集合属性的 ViewModel 需要实现
    /// </summary>
    public interface ICollectionViewModel
    {
        /// <summary>
        /// 获取 ViewModel 与该 ViewModel 的集合联系的 ViewModel 
        /// </summary>
        /// <returns></returns>
        List<IRefObject> GetValues();
    }
}
