/*
 * Attribute marking a property read-only, optionally naming the binding path that decides it; with
 * the parameterless constructor BindingName stays null.
 */
using System;

namespace ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute
{
    public class IsReadOnlyAttribute : Attribute
    {
        public IsReadOnlyAttribute()
        {

        }

        /// <summary>
        /// 比如说：true,false...
        /// </summary>
        /// <param name="name">绑定路径</param>
        public IsReadOnlyAttribute(string name)
        {
            BindingName = name;
        }
        /// <summary>
        /// 绑定名称
        /// </summary>
        public string BindingName { get; set; }
    }
}
