/*
 * Gathers, once per construction, the public instance members of a type that carry
 * ScriptAttribute, including inherited members and attributes, with their attribute lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ZALVIRIO.SCADA.Common.Script;

namespace ZALVIRIO.SCADA.Common.Object
{
    /// <summary>
    /// 类型中带脚本特性的成员
    /// </summary>
    public class ClassInfo
    {
        public ClassInfo(Type type)
        {
            MemberInfoAndAttrs = new Dictionary<MemberInfo, List<ScriptAttribute>>();
            foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                var attrs = member.GetCustomAttributes<ScriptAttribute>(true).ToList();
                // Members without the attribute are left out, so the dictionary holds only
                // scripted members.
                if (attrs.Count > 0)
                {
                    MemberInfoAndAttrs.Add(member, attrs);
                }
            }
        }

        public Dictionary<MemberInfo, List<ScriptAttribute>> MemberInfoAndAttrs { get; }
    }
}
