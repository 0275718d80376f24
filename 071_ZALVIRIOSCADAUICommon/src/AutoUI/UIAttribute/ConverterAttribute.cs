/*
 * Attribute that carries a converter name as a plain string; the parameterless constructor leaves
 * ConverterName null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute
{
    /// <summary>
    /// 类型转换
    /// </summary>
    public class ConverterAttribute : Attribute
    {
        public ConverterAttribute()
        {
        }
        public ConverterAttribute(string converterName)
        {
            this.ConverterName = converterName;
        }
        /// <summary>
        /// 类型转换
        /// </summary>
        public string ConverterName
        {
            get; set;
        }
    }
}
