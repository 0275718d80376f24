using System;

namespace ZALVIRIO.SCADA.UICommon.WindowManage.Interface
{
    /// <summary>
    /// 该接口用于通知关闭
    /// </summary>
    public interface INotifyClose
    {
        /// <summary>
        /// 关闭事件
        /// </summary>
        event EventHandler<DialogResultEventArgs> NotifyClose;
    }
}
