/*
 * Contract for opening an event view that takes a filter and returns a filter.
 */
using ZALVIRIO.SCADA.Common.Event;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    /// <summary>
    /// 事件显示接口
    /// </summary>
    public interface IEventViewHelper
    {
        BaseEventArgsFilter OpenEventArgsView(BaseEventArgsFilter baseEventArgsFilter);
    }
}
