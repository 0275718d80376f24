/*
 * Generic contract exposing one event whose arguments are CollectionChangedEventArgs of T.
 */
using System;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    public interface ICollectionChanged<T>
    {
        event EventHandler<CollectionChangedEventArgs<T>> NotifyCollectionChanged;
    }
}
