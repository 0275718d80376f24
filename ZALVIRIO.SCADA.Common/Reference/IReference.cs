/*
 * Contract for a project's cross-reference table, keyed by string, where objects are listened to
 * or released one at a time.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Common.Reference
{
    /// <summary>
    /// 工程的交叉引用表
    /// </summary>
    public interface IReference
    {
        Dictionary<string, List<RefProperty>> ReferenceDic { get; }

        void Init();

        void Listen(IRefObject obj);

        void UnListen(IRefObject obj);
    }
}
