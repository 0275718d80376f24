/*
 * Contract for a view that displays which objects a rename of a full path affects, given as a
 * dictionary keyed by address, and that supplies a MellariaWindowSetting.
 */
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    public interface IReferenceRenameView
    {
        /// <summary>
        /// 显示重命名影响
        /// </summary>
        /// <param name="renameFullName">需要重命名的完整的路径名称</param>
        /// <param name="objRefInfos">影响的对象list,地址放键，影响集合</param>
        void DisplayReNameInfluence(string renameFullName, Dictionary<string, IRefObject> objRefInfos);
        /// <summary>
        /// 获设置接口
        /// </summary>
        /// <returns></returns>
        MellariaWindowSetting GetMellariaWindowSetting();
    }
}
