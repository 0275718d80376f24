/*
 * Public facade that forwards reference queries and replacements to a ReferenceEngine and raises
 * NeedSave with the module names a replacement touched. ResetManagerInstance must run before the
 * other calls, because apart from GetAllRefObjects they reach the engine field without a null
 * check. ClearManagerInstance tears the engine down and empties that field.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Reference.Interfaces;
using ZALVIRIO.SCADA.Reference.ReferenceModel;
using ZALVIRIO.SCADA.Reference.Utility;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.Reference.ReferenceModel
{
	public class ReferenceAccess : IReferenceAccess
	{
		public event EventHandler<NotifySaveEventArgs> NeedSave;
		private IReferenceEngine _referenceEngine;

		#region 实例 销毁
		public void ResetManagerInstance()
		{
			_referenceEngine = new ReferenceEngine();
			_referenceEngine.ResetManagerInstance();
		}
		public void ClearManagerInstance()
		{
			_referenceEngine.ClearManagerInstance();
			_referenceEngine = null;
		}
		#endregion

		private void FireNeedSaveEvent(List<string> headerNames)
		{
			// Raised with whatever list the engine returned, which can be null when no old path
			// had references.
			NeedSave?.Invoke(this, new NotifySaveEventArgs(headerNames));
		}

		#region 定位 按精确全名查找
		
		public Dictionary<RefProperty, List<RefValue>> GetObjectUse(string path)
		{
            return _referenceEngine.GetObjectUse(path);
		}

		public Dictionary<string, List<RefValue>> GetRefObjects(List<string> refPaths)
		{
			return _referenceEngine.GetRefObjects(refPaths);
		}


		public List<RefValue> GetRefObjects(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return null;

			// The result dictionary only holds paths that have references, so for a path with
			// none, list stays null and null is returned.
			GetRefObjects(new List<string> { path }).TryGetValue(path, out var list);

			return list;
		}
		
		//===========================================统计
		public List<RefValue> SearchError()
		{
			return _referenceEngine.SearchError();
		}

		/// <summary>
		/// 特定类型的实例数量
		/// </summary>
		public int SearchType(Type type)
		{
			return _referenceEngine.SearchTypeCount(type);
		}


		//列表中统计依赖次数
		public Dictionary<string, int> SearchObjectCount(List<string> paths)
		{
			// Paths with no references are absent rather than counted as zero; for example, [a.x,
			// a.y] where only a.x is referenced twice yields {a.x: 2}.
			return GetRefObjects(paths).ToDictionary(kv => kv.Key, kv => kv.Value.Count);
		}

		public void Replace(string oldPath, string newPath)
		{
			Replace(new List<Tuple<string, string>> { new Tuple<string, string>(oldPath, newPath) });
		}
		public void Replace(string oldName, string newName, string parentPath)
		{
			try
			{
				//检查入参合法性
				if (!ScriptHelper.IsValidFullPath(parentPath) || string.IsNullOrWhiteSpace(oldName) || string.IsNullOrWhiteSpace(newName))
					return;
				// Turns the rename of one child of parentPath into old/new pairs for that path and
				// every path below it; any exception from the lookup or the replacement is logged
				// here and not rethrown.
				var paths = _referenceEngine.GetGroupNameChanges(oldName, newName, parentPath);
				Replace(paths);
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
			}
		}
		public void Replace(List<Tuple<string, string>> replacePaths)
		{
			if (replacePaths == null)
				return;
			var headerNames = _referenceEngine.Replace(replacePaths);
			FireNeedSaveEvent(headerNames);
		}

		public void ReplaceRefObjects(string newPath, List<RefValue> refValues)
		{
			if (refValues == null || refValues.Count <= 0)
				return;
			//要替换的引用
			var headerNames = _referenceEngine.ReplaceRefObjects(new Tuple<string, List<RefValue>>(newPath, refValues));
			FireNeedSaveEvent(headerNames);
		}

		public object GetTestObject(string command)
		{
			return _referenceEngine.GetTestObject(command);
		}

		public Dictionary<string, IRefObject> GetAllRefObjects()
		{
			// Returns null instead of throwing when no engine is set.
			return _referenceEngine?.GetAllRefObjects();
		}
		#endregion
	}
}
