/*
 * Attribute that marks properties, methods and fields visible to scripts and may be applied more
 * than once. It carries a display name, a member category, a visibility level and description
 * lines. Project registration still walks a property excluded from saved JSON when the property
 * carries this attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.Common.Script
{
    /// <summary>
    /// 标记脚本可见的属性与方法
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public class ScriptAttribute : Attribute
    {
        public ScriptAttribute()
        {
        }

        public ScriptAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// The description and its further lines become the description lines.
        /// </summary>
        public ScriptAttribute(VisibleLevel visibleLevel, string description, params string[] lines)
        {
            VisibleLevel = visibleLevel;
            DescLines = new List<string> { description };
            DescLines.AddRange(lines);
        }

        public ScriptType ScriptType { get; set; }

        public VisibleLevel VisibleLevel { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// This stays null unless the description constructor was used.
        /// </summary>
        public List<string> DescLines { get; }
    }
}
