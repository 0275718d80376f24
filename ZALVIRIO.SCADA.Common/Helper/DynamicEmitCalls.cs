/*
 * Replaces reflection calls with cached compiled delegates. Member lookups are cached per type and
 * name. The getter, setter and invoker builders compile an expression tree once per member and
 * return the same delegate afterwards. All caches are concurrent dictionaries; when two threads
 * race, GetOrAdd may build a delegate twice but keeps only one.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 调用目标方法：target为实例（静态方法为null），parameters为参数
    /// </summary>
    public delegate object FastInvokeHandler(object target, object[] parameters);

    /// <summary>
    /// 用编译后的表达式代替反射读写属性、调用方法；成员和委托按类型缓存
    /// </summary>
    public static class DynamicEmitCalls
    {
        /// <summary>
        /// Misses are cached as null too, so repeated lookups of a missing name do not scan the
        /// type again.
        /// </summary>
        private static readonly ConcurrentDictionary<(Type, string), PropertyInfo> Properties = new ConcurrentDictionary<(Type, string), PropertyInfo>();
        private static readonly ConcurrentDictionary<(Type, string), FieldInfo> Fields = new ConcurrentDictionary<(Type, string), FieldInfo>();
        private static readonly ConcurrentDictionary<PropertyInfo, Func<object, object>> Getters = new ConcurrentDictionary<PropertyInfo, Func<object, object>>();
        private static readonly ConcurrentDictionary<PropertyInfo, Action<object, object>> Setters = new ConcurrentDictionary<PropertyInfo, Action<object, object>>();
        private static readonly ConcurrentDictionary<MethodInfo, FastInvokeHandler> Invokers = new ConcurrentDictionary<MethodInfo, FastInvokeHandler>();

        /// <summary>
        /// 公共实例属性（派生类隐藏基类同名属性时取派生类的），没有时返回null
        /// </summary>
        public static PropertyInfo GetPropertyInfo(Type type, string propertyName)
        {
            // Indexers are excluded. When a derived class hides a property with new, both
            // declarations come back from GetProperties, and ordering by Depth picks the most
            // derived one: Derived (depth 3: object, Base, Derived) wins over Base (depth 2).
            return Properties.GetOrAdd((type, propertyName), key => key.Item1.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == key.Item2 && p.GetIndexParameters().Length == 0)
                .OrderByDescending(p => Depth(p.DeclaringType))
                .FirstOrDefault());
        }

        /// <summary>
        /// 实例字段（含非公共的），没有时返回null
        /// </summary>
        public static FieldInfo GetFieldInfo(Type type, string fieldName)
        {
            // Type.GetField does not return private fields declared on base classes, so those give
            // null here.
            return Fields.GetOrAdd((type, fieldName), key => key.Item1.GetField(key.Item2, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));
        }

        public static Func<object, object> GetPropertyGetter(PropertyInfo property)
        {
            return Getters.GetOrAdd(property, p =>
            {
                var instance = Expression.Parameter(typeof(object), "instance");
                // Converting the result to object boxes value-type properties; an instance of the
                // wrong type makes the delegate throw InvalidCastException.
                var body = Expression.Convert(Expression.Property(Expression.Convert(instance, p.DeclaringType), p), typeof(object));
                return Expression.Lambda<Func<object, object>>(body, instance).Compile();
            });
        }

        public static Action<object, object> GetPropertySetter(PropertyInfo property)
        {
            return Setters.GetOrAdd(property, p =>
            {
                var instance = Expression.Parameter(typeof(object), "instance");
                var value = Expression.Parameter(typeof(object), "value");
                // The value is unboxed or cast straight to the property type with no numeric
                // widening, so a boxed int passed for a long property throws. A property without a
                // setter makes building the delegate throw.
                var body = Expression.Assign(Expression.Property(Expression.Convert(instance, p.DeclaringType), p), Expression.Convert(value, p.PropertyType));
                return Expression.Lambda<Action<object, object>>(body, instance, value).Compile();
            });
        }

        public static FastInvokeHandler GetMethodInvoker(this MethodInfo method)
        {
            return Invokers.GetOrAdd(method, m =>
            {
                var target = Expression.Parameter(typeof(object), "target");
                var parameters = Expression.Parameter(typeof(object[]), "parameters");
                // Each argument comes from the array slot at the same position, and a by-ref
                // parameter takes a value of its element type. An array shorter than the parameter
                // list throws IndexOutOfRangeException when the delegate is called.
                var args = m.GetParameters().Select((p, i) => (Expression)Expression.Convert(
                    Expression.ArrayIndex(parameters, Expression.Constant(i)),
                    p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType)).ToArray();
                // Static methods get no instance, so target is ignored for them.
                var call = Expression.Call(m.IsStatic ? null : Expression.Convert(target, m.DeclaringType), m, args);
                // A void method is wrapped to return null so that every invoker fits
                // FastInvokeHandler.
                Expression body = m.ReturnType == typeof(void)
                    ? Expression.Block(call, Expression.Constant(null))
                    : Expression.Convert(call, typeof(object));
                return Expression.Lambda<FastInvokeHandler>(body, target, parameters).Compile();
            });
        }

        private static int Depth(Type type)
        {
            // Counts the type and all its bases, so object itself is 1.
            int depth = 0;
            for (var t = type; t != null; t = t.BaseType)
            {
                depth++;
            }
            return depth;
        }
    }
}
