/*
 * Holds the description of one automatically generated UI field: a binding path, a label, the
 * value type and current value, the options list and paths used when the field is limited to a set
 * of choices, and a read-only state. Every property except Tag follows one pattern: the setter
 * compares the new value with its backing field and calls OnPropertyChanged from
 * NotifyPropertyChanged only when they differ, so re-assigning the same value raises nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Xceed.Wpf.Toolkit;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;

namespace ZALVIRIO.SCADA.UICommon.AutoUI
{
    public class AutoViewItem : NotifyPropertyChanged
    {
        /// <summary>
        /// Plain auto-property with no notification, so bindings on Tag do not refresh when it is
        /// reassigned.
        /// </summary>
        public object Tag { get; set; }
        private string _BindingPath;
        /// <summary>
        /// 绑定路径
        /// </summary>
        public string BindingPath
        {
            get
            {
                return _BindingPath;
            }
            set
            {
                if (value != _BindingPath)
                {
                    _BindingPath = value;
                    // The string passed must match the property name exactly, not the field name,
                    // so renaming the property means renaming this literal too.
                    this.OnPropertyChanged("BindingPath");
                }
            }
        }
        /// <summary>
        /// Backing field spelled differently from DisplayName; the notification below uses
        /// "DisplayName", the property's name.
        /// </summary>
        private string _DisPlayName;
        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName
        {
            get
            {
                return _DisPlayName;
            }
            set
            {
                if (value != _DisPlayName)
                {
                    _DisPlayName = value;
                    this.OnPropertyChanged("DisplayName");
                }
            }
        }

        private Type _Type;
        /// <summary>
        /// 绑定属性类型
        /// </summary>
        public Type Type
        {
            get
            {
                return _Type;
            }
            set
            {
                if (value != _Type)
                {
                    _Type = value;
                    this.OnPropertyChanged("Type");
                }
            }
        }
        private object _Value;
        /// <summary>
        /// 绑定的值
        /// </summary>
        public object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Value is typed object, so != compares references: assigning a newly boxed 5 when
                // the field already holds a boxed 5 counts as a change and raises the event, while
                // assigning the same instance again does not.
                if (value != _Value)
                {
                    _Value = value;
                    this.OnPropertyChanged("Value");
                }
            }
        }
        /// <summary>
        /// IsLimitve raises its notification under that exact spelling, so bindings must use the
        /// name as written.
        /// </summary>
        private bool _IsLimitve;
        /// <summary>
        /// 是否限定
        /// </summary>
        public bool IsLimitve
        {
            get
            {
                return _IsLimitve;
            }
            set
            {
                if (value != _IsLimitve)
                {
                    _IsLimitve = value;
                    this.OnPropertyChanged("IsLimitve");
                }
            }
        }
        private IEnumerable _ItemsSource;

        public IEnumerable ItemsSource
        {
            get
            {
                return _ItemsSource;
            }
            set
            {
                if (value != _ItemsSource)
                {
                    _ItemsSource = value;
                    this.OnPropertyChanged("ItemsSource");
                }
            }
        }
        /// <summary>
        /// DisplayMemberPath is backed by this field, and its notification names
        /// "DisplayMemberPath", not the field.
        /// </summary>
        private string _DisplayPath;
        /// <summary>
        /// 限定显示的路径
        /// </summary>
        public string DisplayMemberPath
        {
            get
            {
                return _DisplayPath;
            }
            set
            {
                if (value != _DisplayPath)
                {
                    _DisplayPath = value;
                    this.OnPropertyChanged("DisplayMemberPath");
                }
            }
        }
        private string _SelectedValuePath;
        /// <summary>
        /// 选择的值
        /// </summary>
        public string SelectedValuePath
        {
            get
            {
                return _SelectedValuePath;
            }
            set
            {
                if (value != _SelectedValuePath)
                {
                    _SelectedValuePath = value;
                    this.OnPropertyChanged("SelectedValuePath");
                }
            }
        }
        private bool _IsReadOnly;

        /// <summary>
        /// 是支持只读
        /// </summary>
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            set
            {
                if (value != _IsReadOnly)
                {
                    _IsReadOnly = value;
                    this.OnPropertyChanged("IsReadOnly");
                }
            }
        }
    }
}
