using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Reference.Utility
{
	public static class Extensions
	{
		/// <summary>
		/// 最上层的父视图模型
		/// </summary>
		public static BaseViewModel GetRoot(this BaseViewModel viewModel)
		{
			var root = viewModel;
			while (root?.Parent != null)
			{
				root = root.Parent;
			}
			return root;
		}

		/// <summary>
		/// 加入键对应的列表，列表不存在时新建
		/// </summary>
		public static void AddKeyValue<TKey, TValue>(this Dictionary<TKey, List<TValue>> dic, TKey key, TValue value)
		{
			if (!dic.TryGetValue(key, out var list))
			{
				list = new List<TValue>();
				dic.Add(key, list);
			}
			list.Add(value);
		}
	}
}
