/*
 * Reflection helpers that return attributes on a member or type, either as the first one of a
 * given type or as a sequence, by filtering the untyped results of GetCustomAttributes by type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZALVIRIO.SCADA.UICommon.Helper
{
    public static class CustomAttributeExtensions
    {
        /// <summary>
        /// This overload includes inherited attributes, while the untyped
        /// GetCustomAttributes(element) below does not.
        /// </summary>
        public static T GetCustomAttribute<T>(this MemberInfo element) where T : Attribute
        {
            return GetCustomAttribute<T>(element, true);
        }
        public static T GetCustomAttribute<T>(this MemberInfo element, bool inherit) where T : Attribute
        {
            // Returns null when the member carries no attribute of type T; when there are several,
            // the first in reflection order is taken.
            return element.GetCustomAttributes(inherit).OfType<T>().FirstOrDefault();
        }

        public static T GetCustomAttribute<T>(this Type type, bool inherit) where T : Attribute
        {
            return type.GetCustomAttributes(inherit).OfType<T>().FirstOrDefault();
        }

        public static IEnumerable<Attribute> GetCustomAttributes(this MemberInfo element)
        {
            return element.GetCustomAttributes(false).Select(t => (Attribute)t);
        }

        public static IEnumerable<Attribute> GetCustomAttributes(this MemberInfo element, bool inherit)
        {
            return element.GetCustomAttributes(inherit).Select(t => (Attribute)t);
        }

        public static IEnumerable<T> GetCustomAttributes<T>(this MemberInfo element, bool inherit = true) where T : Attribute
        {
            return element.GetCustomAttributes(inherit).Where(t => t is T).Select(t => (T)t);
        }
    }
}
