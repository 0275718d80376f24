/*
 * Host contract exposing the current project and property change notification.
 */
using System.ComponentModel;

namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 服务宿主：持有当前工程
    /// </summary>
    public interface IServer : INotifyPropertyChanged
    {
        IProject Project { get; }
    }
}
