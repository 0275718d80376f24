using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZALVIRIO.SCADA.Reference.Utility
{
	/// <summary>
	/// 分析对象上的引用属性：标记了 ReferenceAttribute 的公共属性。每个对象以自己的全名登记它的引用属性
	/// </summary>
	public static class RefAnalyser
	{
		/// <summary>
		/// 类型本身标记了 ReferenceAttribute（可被引用的对象）
		/// </summary>
		public static bool HasAttribute(Type type, out ReferenceAttribute refAttr)
		{
			refAttr = type?.GetCustomAttribute<ReferenceAttribute>(true);
			return refAttr != null;
		}

		/// <summary>
		/// 对象的引用属性及其当前值；rootName 为登记用的全名。对象没有引用属性时返回 null
		/// </summary>
		public static List<RefProperty> InitRefPropertys(IRefObject obj, out string rootName)
		{
			rootName = GetRefObj(obj)?.FullName;
			if (obj == null)
				return null;

			var props = GetRefPropertyInfos(obj.GetType())
				.Select(p => new RefProperty { Parent = obj, PropertyName = p.Name, Value = obj.GetPropertyValue(p.Name) })
				.ToList();
			return props.Count == 0 ? null : props;
		}

		/// <summary>
		/// 属性所在的引用对象：引用属性登记在声明它的对象本身
		/// </summary>
		public static IRefObject GetRefObj(IRefObject obj)
		{
			return obj;
		}

		/// <summary>
		/// 按引用属性所在的对象分组
		/// </summary>
		public static Dictionary<T, List<RefProperty>> ConvertRefProperties<T>(List<RefProperty> refProperties) where T : class
		{
			var res = new Dictionary<T, List<RefProperty>>();
			foreach (var rp in refProperties)
			{
				if (rp.GetHostRefObject() is T host)
					res.AddKeyValue(host, rp);
			}
			return res;
		}

		/// <summary>
		/// 分组的引用属性合为一个列表
		/// </summary>
		public static List<RefProperty> ConvertRefPropertyDic<T>(Dictionary<T, List<RefProperty>> dic)
		{
			return dic.Values.Where(v => v != null).SelectMany(v => v).ToList();
		}

		/// <summary>
		/// 引用属性本身，以及它引用的对象上的引用属性（沿引用链，每个对象只取一次）
		/// </summary>
		public static void GetAllRefProperties(RefProperty refProperty, List<RefProperty> refProperties)
		{
			if (refProperty == null || refProperties.Contains(refProperty))
				return;
			refProperties.Add(refProperty);
			if (refProperty.Value is IRefObject target && !refProperties.Any(rp => rp.Parent == target))
			{
				foreach (var rp in InitRefPropertys(target, out _) ?? new List<RefProperty>())
				{
					GetAllRefProperties(rp, refProperties);
				}
			}
		}

		internal static PropertyInfo GetRefPropertyInfo(RefProperty refProperty)
		{
			return refProperty.Parent == null ? null
				: GetRefPropertyInfos(refProperty.Parent.GetType()).FirstOrDefault(p => p.Name == refProperty.PropertyName);
		}

		private static IEnumerable<PropertyInfo> GetRefPropertyInfos(Type type)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.GetIndexParameters().Length == 0 && p.IsDefined(typeof(ReferenceAttribute), true));
		}
	}
}
