/*
 * Plain data classes for describing menus as trees: each node holds a UICommand and its children.
 * CustomMenuItemModel adds a separator flag and a child collection that is created the first time
 * it is read.
 */
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    public class UserNotifyIconMenu
    {
        public UICommand Command { get; set; }
        /// <summary>
        /// Initialized empty, so new nodes can be added to at once; it is null only if set to null.
        /// </summary>
        public List<UserNotifyIconMenu> ChildConfigs { get; set; } = new List<UserNotifyIconMenu>();
    }

    public class CustomMenuItemModel
    {
        private UICommand _command;
        public UICommand Command
        {
            get { return _command; }
            set
            {
                // The equality check only skips redundant assignments; no change notification is
                // raised.
                if (value != _command)
                {
                    _command = value;
                }
            }
        }

        private bool _insertSeparator;
        public bool InsertSeparator
        {
            get { return _insertSeparator; }
            set
            {
                if (value != _insertSeparator)
                {
                    _insertSeparator = value;
                }
            }
        }


        private System.Collections.ObjectModel.ObservableCollection<CustomMenuItemModel> _childItems;
        public System.Collections.ObjectModel.ObservableCollection<CustomMenuItemModel> ChildItems
        {
            get
            {
                // The collection is created the first time it is read, so after the setter is
                // given null the next read returns a new empty collection.
                return _childItems ?? (_childItems = new System.Collections.ObjectModel.ObservableCollection<CustomMenuItemModel>());
            }
            set
            {
                if (_childItems != value)
                {
                    _childItems = value;
                }
            }
        }
    }
}
