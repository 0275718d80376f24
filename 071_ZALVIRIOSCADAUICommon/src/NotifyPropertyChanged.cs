/*
 * Base class that raises PropertyChanged by name, taking the name from the calling member, an
 * explicit string, or a property lambda. It also carries an IsModify flag that notifies only when
 * its value actually changes.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace ZALVIRIO.SCADA.UICommon
{
    /// <summary>
    /// 属性变更通知基类
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        private bool _isModify;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 对象是否已修改
        /// </summary>
        public virtual bool IsModify
        {
            get
            {
                return _isModify;
            }
            set
            {
                // An equal value returns early, so setting IsModify to its current state raises
                // nothing.
                if (_isModify == value) return;

                _isModify = value;
                OnPropertyChanged(nameof(IsModify));
            }
        }

        /// <summary>
        /// 通知属性已变更，不传参数时取调用方的属性名
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 通知属性已变更，属性名取自表达式 () => Property
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            // When the body is a conversion, such as () => (object)Count, the member expression
            // sits in the UnaryExpression's operand.
            MemberExpression member = property.Body as MemberExpression;
            if (member == null && property.Body is UnaryExpression unary)
            {
                member = unary.Operand as MemberExpression;
            }
            // If the body is neither form, the name is null. PropertyChangedEventArgs treats a
            // null name as "all properties changed".
            OnPropertyChanged(member?.Member.Name);
        }
    }
}
