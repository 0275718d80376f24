/*
 * Names one reference-holding property of an object together with the value that property refers
 * to.
 */
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Common.Reference
{
    /// <summary>
    /// 对象上的一个引用属性
    /// </summary>
    public class RefProperty
    {
        /// <summary>
        /// 属性所在的对象
        /// </summary>
        public IRefObject Parent { get; set; }

        public string PropertyName { get; set; }

        /// <summary>
        /// 属性引用的值
        /// </summary>
        public object Value { get; set; }

        public string FullName
        {
            // This is null whenever no parent object is set.
            get { return Parent?.FullName; }
        }

        public IRefObject GetHostRefObject()
        {
            return Parent;
        }

        public string Display()
        {
            // Joins the owner's full name, a dot and the property name, so owner Line1.Pump with
            // property Target gives Line1.Pump.Target. With no parent the result starts with the
            // dot.
            return FullName + "." + PropertyName;
        }
    }
}
