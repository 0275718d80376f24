using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZALVIRIO.SCADA.Reference.Utility
{
	/// <summary>
	/// 引用路径：取出引用属性中的路径，改名后写回
	/// </summary>
	public static class ScriptHelper
	{
		/// <summary>
		/// 以点分隔、各段不为空的对象全名，如 "IO.Device1.Tag1"
		/// </summary>
		public static bool IsValidFullPath(string path)
		{
			return !string.IsNullOrWhiteSpace(path) && path.Split('.').All(s => !string.IsNullOrWhiteSpace(s));
		}

		/// <summary>
		/// 引用属性中的各处引用。属性写明 ConvertType 时由它取出；否则字符串值为一个路径，引用对象取其全名，
		/// 字符串列表每项一个路径
		/// </summary>
		public static List<RefValue> GetRefValues(RefProperty refProperty)
		{
			var converter = CreateConverter(refProperty);
			if (converter is IRefPropertyConvert convert)
				return convert.GetRefValues(refProperty) ?? new List<RefValue>();

			IEnumerable<string> paths;
			switch (refProperty.Value)
			{
				case string s:
					paths = new[] { s };
					break;
				case IRefObject o:
					paths = new[] { o.FullName };
					break;
				case IEnumerable<string> list:
					paths = list;
					break;
				default:
					paths = Enumerable.Empty<string>();
					break;
			}
			return paths.Where(IsValidFullPath).Select(p => new RefValue { RefProperty = refProperty, Value = p }).ToList();
		}

		/// <summary>
		/// 把每个引用属性中的引用改为字典给出的新路径，写回属性所在的对象
		/// </summary>
		public static void ReplaceValueByDic(Dictionary<RefProperty, Dictionary<RefValue, string>> newPaths)
		{
			foreach (var kv in newPaths)
			{
				var refProperty = kv.Key;
				if (CreateConverter(refProperty) is IRefPropertyWriteConvert write)
				{
					write.Write(kv.Value);
					continue;
				}

				var property = RefAnalyser.GetRefPropertyInfo(refProperty);
				if (property == null || !property.CanWrite)
					continue;
				object value = refProperty.Value;
				if (value is string)
				{
					value = kv.Value.FirstOrDefault(rv => rv.Key.Value == (string)refProperty.Value).Value ?? value;
				}
				else if (value is List<string> list)
				{
					value = list.Select(p => kv.Value.FirstOrDefault(rv => rv.Key.Value == p).Value ?? p).ToList();
				}
				else
				{
					continue;
				}
				property.SetValue(refProperty.Parent, value);
				refProperty.Value = value;
			}
		}

		private static object CreateConverter(RefProperty refProperty)
		{
			var convertType = RefAnalyser.GetRefPropertyInfo(refProperty)?.GetCustomAttribute<ReferenceAttribute>(true)?.ConvertType;
			return convertType == null ? null : Activator.CreateInstance(convertType);
		}
	}
}
