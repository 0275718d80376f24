/*
 * Hands out one shared CollectionChangedEventArgs<T> for each closed type T, reused for every add,
 * remove and reset notification, plus a save event that carries module names. Each Create call
 * overwrites the same instance and the same one-slot array. A handler must therefore read or copy
 * Action and the item lists before the next Create call, because a kept args object shows later
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    public class CollectionChangedEventArgs<T> : EventArgs
    {
        public static CollectionChangedEventArgs<T> GetDefaultInstance()
        {
            return _instance;
        }

        public NotifyCollectionChangedAction Action { get; private set; }
        public IEnumerable<T> NewItems { get; private set; }

        public IEnumerable<T> OldItems { get; private set; }

        /// <summary>
        /// One-element buffer shared by CreateAddOne and CreateDeleteOne, so NewItems or OldItems
        /// enumerates exactly the single item last passed in.
        /// </summary>
        private static T[] OneItem = new T[1];

        private static CollectionChangedEventArgs<T> _instance = new CollectionChangedEventArgs<T>();

        public static CollectionChangedEventArgs<T> CreateAddOne(T newItem)
        {
            // OneItem is shared by Add and Remove, so the other list is cleared here; a NewItems
            // array kept from earlier would also show a later removed item.
            OneItem[0] = newItem;
            _instance.NewItems = OneItem;
            _instance.OldItems = null;
            _instance.Action = NotifyCollectionChangedAction.Add;
            return _instance;
        }

        public static CollectionChangedEventArgs<T> CreateDeleteOne(T oldItem)
        {
            OneItem[0] = oldItem;
            _instance.OldItems = OneItem;
            _instance.NewItems = null;
            _instance.Action = NotifyCollectionChangedAction.Remove;
            return _instance;
        }

        public static CollectionChangedEventArgs<T> CreateReset()
        {
            _instance.Action = NotifyCollectionChangedAction.Reset;
            return _instance;
        }
       
    }

    public class NotifySaveEventArgs : EventArgs
    {
        public List<string> ModuleNames { get; }

        /// <summary>
        /// Stores the caller's list itself, so later changes to that list show through ModuleNames.
        /// </summary>
        public NotifySaveEventArgs(List<string> headerNames)
        {
            ModuleNames = headerNames;
        }
    }
}
