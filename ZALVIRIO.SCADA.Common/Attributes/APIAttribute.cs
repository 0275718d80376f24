/*
 * Marks a method as an externally offered command; the constructor copies the given description
 * lines, in order, into a new list.
 */
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Common.Attributes
{
    /// <summary>
    /// 标记对外提供为接口的命令方法；参数为说明行
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class APIAttribute : Attribute
    {
        public APIAttribute(params string[] descLines)
        {
            DescLines = new List<string>(descLines);
        }

        public List<string> DescLines { get; }
    }
}
