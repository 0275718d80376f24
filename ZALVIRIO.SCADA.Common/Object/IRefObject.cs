/*
 * Read-only view of an object that can be referenced, raising change notifications.
 */
using System.ComponentModel;

namespace ZALVIRIO.SCADA.Common.Object
{
    /// <summary>
    /// 可被引用的对象
    /// </summary>
    public interface IRefObject : INotifyPropertyChanged
    {
        string Name { get; }

        string FullName { get; }

        object GetPropertyValue(string propertyName);
    }
}
