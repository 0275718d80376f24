/*
 * Answers reference queries by merging two sources: reference properties cached by the view model
 * manager and the ModelManager index, with a cached view model used in place of the index entry of
 * the same full name. ResetManagerInstance builds both managers, installs the index as the
 * project's References and registers the view model manager; ClearManagerInstance undoes this.
 * GetRefValuesDic inverts the merged properties into a map from referenced path to RefValue list,
 * which feeds path lookups, error search and replacement. Replacement pairs each RefValue with its
 * new path, collects the module names of the hosting objects, and hands ScriptHelper a
 * per-property map.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Reference.Interfaces;
using ZALVIRIO.SCADA.Reference.Utility;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.ViewModelMap;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.Reference.ReferenceModel
{
	public class ReferenceEngine : IReferenceEngine
	{
		#region 入口
		ModelManager _modelManager;
		ViewModelManager _viewModelManager;
		public void ResetManagerInstance()
		{
			_modelManager = new ModelManager();
			_modelManager.Init();
			ServerHostManager.GetServerHost().Project.References = _modelManager;

			_viewModelManager = new ViewModelManager();
			ScadaWindowManager.Register(_viewModelManager, typeof(IViewModelMap));
		}
		public void ClearManagerInstance()
		{
			_modelManager.Dispose();
			_modelManager = null;

			IProject pro = ServerHostManager.GetServerHost().Project;
			if (pro != null)
				pro.References = null;

			_viewModelManager = null;

			ScadaWindowManager.UnRegister(typeof(IViewModelMap));
		}
		#endregion
		public Dictionary<RefProperty, List<RefValue>> GetObjectUse(string path)
		{
			// Returns null for an invalid path, for an old name still held by a renamed view
			// model's model, and for a path found in neither source.
			if (!ScriptHelper.IsValidFullPath(path))
				return null;

			List<RefProperty> usingRefProperties = null;
			Dictionary<RefProperty, List<RefValue>> res = null;

			//直接从界面构建后的引用路径中搜索
			var refCaches = _viewModelManager.RefCaches;
			var kvs = GetKeysFullNameKv(refCaches, out var unUsedNames);
			if (unUsedNames.Contains(path))
				return res;
			// Cached view model properties take precedence; the index is only consulted when no
			// view model carries this exact full name.
			if (kvs.TryGetValue(path, out var model))
			{
				usingRefProperties = refCaches[model];
			}
			else//缓存中没有，只可能是没有打开的窗口
			{
				if (_modelManager.ReferenceDic.TryGetValue(path, out var l))
				{
					usingRefProperties = l;
				}
			}

			if (usingRefProperties != null)
			{
				res = new Dictionary<RefProperty, List<RefValue>>();
				foreach (var prop in usingRefProperties)
				{
					// One property can reference several paths, so its value is a list.
					var vals = ScriptHelper.GetRefValues(prop);
					res[prop] = vals;
				}
			}

			return res;
		}

		/// <summary>
		/// 获得精确路径---->viewmodel
		/// viewModel的key最全，例如：如果新建了一个侧线a的脚本，关闭该窗口 打开一个脚本引用选中了这个侧线，这个脚本没有全部打开，viewModel里没有变量a的viewmodel的，但是引用里有,引用却不是精确的在其他位置
		/// 根据最新的viewModel删除无用的引用
		/// </summary>
		/// <returns></returns>
		private Dictionary<string, BaseViewModel> GetKeysFullNameKv(Dictionary<BaseViewModel, List<RefProperty>> refCaches, out HashSet<string> unUsedNames)
		{
			// Names whose model full name differs from the view model's own full name go into
			// unUsedNames, so callers skip the stale index entry for the model's name.
			unUsedNames = new HashSet<string>();
			var kvViewModelFullName = new Dictionary<string, BaseViewModel>();
			//viewModel的名字肯定是相同的
			foreach (var vmKey in refCaches.Keys.OrderBy(k => k.MapId))
			{
				var fullPath = vmKey.FullName;
				if (fullPath != null)
				{
					kvViewModelFullName[fullPath] = vmKey;
				}
			}
			foreach (var kv in kvViewModelFullName)
			{
				var refObject = (kv.Value.Model as IRefObject)?.FullName;
				// Example: a view model keyed a.b.d whose model is still named a.b.c marks a.b.c
				// unused.
				if (ScriptHelper.IsValidFullPath(refObject) && refObject != kv.Key)   //有引用 且 引用实际新名字 不等于 viewModel界面名字
					unUsedNames.Add(refObject);//当前展示的引用vm中某个引用不是正确的FullName
			}

			return kvViewModelFullName;
		}

		//优化性能：同一个引用只用计算一次脚本
		//hint为什么使用字典,引用相等的判断：值类型Equals,引用类型为地址相等
		internal Dictionary<string, List<RefValue>> GetRefValuesDic()
		{
			var res = new Dictionary<string, List<RefValue>>();

			var refCaches = _viewModelManager.RefCaches;
			//精确的name-vm
			var kvViewModel = GetKeysFullNameKv(refCaches, out var unUsedNames);
			// The union visits each name once, so names that appear only in the index and names
			// that appear only in view models are both covered.
			foreach (var name in _modelManager.ReferenceDic.Keys.Union(kvViewModel.Keys))
			{
				//不用在进行任何计算
				if (unUsedNames.Contains(name))
					continue;

				List<RefProperty> props = null;
				if (kvViewModel.TryGetValue(name, out var model))
				{
					// A deleted view model contributes nothing, and because the else branch is
					// skipped, its index entry is not used either.
					if (model.ObjectState != ObjectStatus.Delete)
					{
						props = refCaches[model];
					}
				}
				else
				{
					if (_modelManager.ReferenceDic.TryGetValue(name, out var l))
					{
						props = l;       //最终需要计算引用的值
					}
				}

				if (props != null)//父节点会修改的
				{
					foreach (var rp in props)
					{
						//刚添加完引用，引用名不存在 {例如复制拷贝}
						var refValues = ScriptHelper.GetRefValues(rp);  //一次引用的精确FullName  一个属性可以引用多个路径  所以返回是列表
						foreach (var rv in refValues)
						{
							// Example: p1 referencing a.x, and p2 referencing a.x and a.y, give
							// {a.x: [rv1, rv2], a.y: [rv3]}.
							if (res.ContainsKey(rv.Value))
								res[rv.Value].Add(rv);
							else
								res.Add(rv.Value, new List<RefValue> { rv });
						}
					}
				}
			}

			return res;
		}
		/// <summary>
		/// 根据指定的路径和引用类型，查找模块和面板类型指定路径的引用，并获得具体的引用窗口的引用属性。
		/// </summary>
		/// <param name="refPaths"></param>
		/// <returns></returns>
		public Dictionary<string, List<RefValue>> GetRefObjects(IEnumerable<string> refPaths)
		{
			var res = new Dictionary<string, List<RefValue>>();
			if (refPaths == null || !refPaths.Any())
				return res;

			// The whole reverse map is rebuilt on every call, so the cost grows with all
			// references in the project, not with the number of requested paths.
			var refDic = GetRefValuesDic();
			foreach (var path in refPaths)
			{
				if (!string.IsNullOrWhiteSpace(path) && refDic.TryGetValue(path, out var list))
				{
					res[path] = list;
				}
			}

			return res;
		}
		public Dictionary<string, IRefObject> GetAllRefObjects()
		{
			// Starts from the project objects keyed by full name. Each view model then overrides
			// them: its model's current name is dropped, and its own key is removed if it is
			// deleted or mapped to the view model otherwise.
			var res = ServerHostManager.GetServerHost().Project.Objects.ToDictionary(kv => kv.Key, kv => (IRefObject)kv.Value);
			foreach (var vmkv in _viewModelManager.GetViewModels())    //viewmodel中
			{
				//已存在的viewModelKey的RefObject在字典中是不同的值
				//原始的refObject应该remove掉,或者已经在viewmodel里重名的修改
                var originalRO = vmkv.Value.Model as IRefObject;
				if(originalRO != null && originalRO.FullName != null)
					res.Remove(originalRO.FullName);

				if (vmkv.Value.ObjectState == ObjectStatus.Delete)
				{
					res.Remove(vmkv.Key);
				}
				else
				{
					res[vmkv.Key] = (IRefObject)vmkv.Value;//直接修改项目中的RefObject 或者当前文件的模型
				}
			}

			return res;
		}
		/// <summary>
		/// 获取特定类型的实例的数量
		/// </summary>
		/// <param name="targetType"></param>
		/// <returns></returns>
		public int SearchTypeCount(Type targetType)
		{
			int res = 0;
			foreach (var kv in GetAllRefObjects())
			{
				// IsAssignableFrom also matches subclasses and implementers, so passing an
				// interface counts every object that implements it.
				if (targetType.IsAssignableFrom(kv.Value.GetType()))
					res++;
			}

			return res;
			//这个方法无法获得非RefObject的一些属性；cycle属性
		}

		public List<RefValue> SearchError()
		{
			var allRefObjects = GetAllRefObjects();

			var errRefs = new List<RefValue>();
			var refValuesDic = GetRefValuesDic();
			foreach (var kv in refValuesDic)
			{
				// A referenced path is an error when no project object or live view model has that
				// full name; every RefValue pointing at such a path is returned.
				if (!allRefObjects.ContainsKey(kv.Key))
					errRefs.AddRange(kv.Value);
			}

			return errRefs;
		}

		public List<Tuple<string, string>> GetGroupNameChanges(string oldName, string newName, string parentPath)
		{
			//检查入参合法性 
			if (!ScriptHelper.IsValidFullPath(parentPath) || string.IsNullOrWhiteSpace(oldName) || string.IsNullOrWhiteSpace(newName))
				return null;

			var refObjs = GetAllRefObjects();
			var oldFullName = parentPath + "." + oldName;
			var newFullName = parentPath + "." + newName;
			// Equality with newFullName is exact, while the prefix test ignores case.
			var newFullNames = refObjs.Keys.Where(k => k == newFullName || k.StartsWith(newFullName + ".", StringComparison.OrdinalIgnoreCase));

			var paths = new List<Tuple<string, string>>();
			foreach (var newName2 in newFullNames)
			{
				// Example: parent a, old b, new c; keys a.c and a.c.x give the pairs (a.b, a.c)
				// and (a.b.x, a.c.x).
				var path = oldFullName + newName2.Substring(newFullName.Length);//除掉oldFullName剪切上newFullName  原来引用这个路径的改成新路径; 而newFullName是可以为空或者没有引用在工程的
				paths.Add(new Tuple<string, string>(path, newName2));
			}

			return paths;
		}

		//1.key1->key2 ;key1->key3  key1 -> key2->key3
		//2.refDic2
		public List<string> Replace(IEnumerable<Tuple<string, string>> replacePaths)
		{
			if (replacePaths == null)
				return null;
			//key:oldValue;
			//Tuple<newValue,oldValueRV>
			var refValues = GetRefObjects(replacePaths.Select(t => t.Item1));
			var updateRV = new List<Tuple<string, List<RefValue>>>();
			foreach (var newParh in replacePaths)
			{
				if (refValues.TryGetValue(newParh.Item1, out var referecesOfOld))
				{
					updateRV.Add(new Tuple<string, List<RefValue>>(newParh.Item2, referecesOfOld));
					refValues.Remove(newParh.Item1);
				}
			}

			// Gets null back when no old path had references, because the array is then empty.
			return ReplaceRefObjects(updateRV.ToArray());
		}
		#region 记录旧引用，以便于引用替换
		public List<string> ReplaceRefObjects(params Tuple<string, List<RefValue>>[] newNameRefValues)
		{
			if (newNameRefValues == null || newNameRefValues.Length == 0)
				return null;

			//要替换的引用
			var moduleSet = new HashSet<string>();
			// Record flattens the input to (RefValue, new path) pairs while collecting module
			// names; Convert groups these by owning RefProperty, so each property's changes arrive
			// together in one dictionary.
			var recordDic = Record(moduleSet, newNameRefValues);
			var oldNameProp = new Dictionary<RefProperty, Dictionary<RefValue, string>>();
			Convert(oldNameProp, recordDic);

			ScriptHelper.ReplaceValueByDic(oldNameProp);

			//通知
			return moduleSet.ToList();
		}

		/// <summary>
		/// 为什么要记录
		/// 例如：a.b.c old ->a.b.d new
		///	     疑问 改变a.b.c的依赖会切换，依赖对象和对象所在的文件是否需要保持一致性
		/// 是，如果文本编辑中是对象使用文本编辑的对象对象发生变化
		///     否，如果树形菜单中使用的是依赖对象的对象流程图保持不变
		/// 正确操作：保存依赖对象a.b.d所在的文件ab,
		///          未保存依赖对象a.b.d所在的文件，切换a.b.c的依赖路径，打开文件ab(发现adb变化了，保存)
		/// </summary>
		/// <param name="moduleSet">引用属性所在的所有模块</param>
		/// <param name="oldNameRefValuesDic"></param>
		private List<Tuple<RefValue, string>> Record(ISet<string> moduleSet, IEnumerable<Tuple<string, List<RefValue>>> oldNameRefValuesDic)
		{
			var referenceDic2 = new List<Tuple<RefValue, string>>();//首先复制一份引用关系
			foreach (var oldNameRefObjects in oldNameRefValuesDic)
			{
				foreach (var refValue in oldNameRefObjects.Item2)
				{
					var module = GetModuleName(refValue.RefProperty.GetHostRefObject());
					if (module != null)
						moduleSet.Add(module);

					referenceDic2.Add(new Tuple<RefValue, string>(refValue, oldNameRefObjects.Item1));
				}
			}

			return referenceDic2;
		}

		private void Convert(Dictionary<RefProperty, Dictionary<RefValue, string>> target, IEnumerable<Tuple<RefValue, string>> source)
		{
			foreach (var refValue2OldValue in source)
			{
				if (target.TryGetValue(refValue2OldValue.Item1.RefProperty, out var refValue2OldValue2))
				{
					// Dictionary.Add throws ArgumentException if the same RefValue appears twice
					// for one property.
					refValue2OldValue2.Add(refValue2OldValue.Item1, refValue2OldValue.Item2);
				}
				else
				{
					var refValue2OldValue2ToAdd = new Dictionary<RefValue, string>();
					refValue2OldValue2ToAdd.Add(refValue2OldValue.Item1, refValue2OldValue.Item2);
					target.Add(refValue2OldValue.Item1.RefProperty, refValue2OldValue2ToAdd);
				}
			}
		}

		#endregion

		private string GetModuleName(IRefObject refObject)
		{
			// For a view model, the module root is tried on the view model, then on its model,
			// then on its parent's model. Objects of neither kind, or with no module root, give
			// null and add no module.
			if (refObject is BaseViewModel vm)
			{
				var mod = vm.ModuleRoot();
				if (mod != null)
					return mod.Name;

				var objModel = vm.Model as IBaseObject;
				if (objModel == null)
				{
					objModel = vm.Parent?.Model as IBaseObject;
				}
				if (objModel != null)
				{
					mod = objModel.ModuleRoot();
					if (mod != null)
						return mod.Name;
				}
			}
			else if (refObject is IBaseObject objModel)
			{
				var mod = objModel.ModuleRoot();
				if (mod != null)
					return mod.Name;
			}

			return null;
		}

		public object GetTestObject(string command)
		{
			return _viewModelManager.GetTestObject(command);
		}
	}
}
