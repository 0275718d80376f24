/*
 * Attribute for properties that refer to other objects or for classes that can be referred to. It
 * carries a display name, an object-reference flag and an optional converter type.
 */
using System;

namespace ZALVIRIO.SCADA.Common.Reference
{
    /// <summary>
    /// 标记引用其他对象的属性，或可被引用的类
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, Inherited = true)]
    public class ReferenceAttribute : Attribute
    {
        public ReferenceAttribute()
        {
        }

        /// <summary>
        /// A display name alone sets IsObjectRef to true, whereas the parameterless form leaves it
        /// false.
        /// </summary>
        public ReferenceAttribute(string displayName)
            : this(displayName, true)
        {
        }

        public ReferenceAttribute(string displayName, bool isObjectRef)
        {
            DisplayName = displayName;
            IsObjectRef = isObjectRef;
        }

        public string DisplayName { get; set; }

        public bool IsObjectRef { get; set; }

        /// <summary>
        /// IRefPropertyConvert 实现类型，从属性值中取出引用
        /// </summary>
        public Type ConvertType { get; set; }
    }
}
