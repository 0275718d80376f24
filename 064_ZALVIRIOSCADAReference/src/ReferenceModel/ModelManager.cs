/*
 * Keeps a map from each object's root full name to the reference-bearing properties that
 * RefAnalyser finds, and keeps their stored values current. Init passes every object of the
 * current project through Listen. Listen indexes the object and subscribes to its PropertyChanged;
 * UnListen unsubscribes and drops the object's entries. When a property changes, the handler
 * resolves the object's reference root and rewrites the matching RefProperty's Value.
 * ReferenceEngine reads ReferenceDic for objects that have no view model cached.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Reference.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ZALVIRIO.SCADA.Reference.ReferenceModel
{
	/// <summary>
	/// 在项目没有启动前添加监听?因为状态改变而没有先修改引用和修改值，而Remove中不予对应处理
	/// </summary>
	class ModelManager : IReference, IDisposable
	{
		/// <summary>
		/// Keyed by root full name; one list can hold properties of objects of different types that
		/// share that name.
		/// </summary>
		public Dictionary<string, List<RefProperty>> ReferenceDic { get; } = new Dictionary<string, List<RefProperty>>();

		public void Init()
		{
			var project = ServerHostManager.GetServerHost().Project;
			if (project == null)
				return;

			foreach (var o in project.Objects.Values)
			{
				Listen(o as IRefObject);
			}
		}

		public void Listen(IRefObject obj)
		{
			if (obj == null)
				return;

			Add(obj);
			obj.PropertyChanged += Object_PropertyChanged;
		}

		public void UnListen(IRefObject obj)
		{
			if (obj == null)
				return;

			obj.PropertyChanged -= Object_PropertyChanged;
			Remove(obj);
		}

		private bool Add(IRefObject obj)
		{
			var refProperties = RefAnalyser.InitRefPropertys(obj, out var rootName);
			// rootName comes from the same analysis call; a null property list means the object
			// has nothing to index, so Add returns false and no entry is made.
			if (refProperties == null)
				return false;

			if (ReferenceDic.TryGetValue(rootName, out var props))
			{
				//CTS-2243 设备与设备组名称相同，对设备组重命名：引用路径未更新
				props.RemoveAll(refP => refP.GetHostRefObject().GetType() == obj.GetType());//类型不同，支持设备和设备组名字相同,设备和设备组引用路径相同
				props.AddRange(refProperties);
			}
			else
			{
				ReferenceDic.Add(rootName, refProperties);
			}

			return true;
		}

		private void Remove(IRefObject obj)
		{
			var root = obj.FullName;
			if (ReferenceDic.TryGetValue(root, out var propList))
			{
				// Only properties from this object's type are dropped; the entry goes once it is empty.
				if (propList.Any(item => item.Parent == obj))
				{
					propList.RemoveAll(refP => refP.GetHostRefObject().GetType() == obj.GetType());
					if (propList.Count == 0)
						ReferenceDic.Remove(root);
				}
			}
		}

		private void Object_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!(sender is IRefObject obj))
				return;

			var refObj = RefAnalyser.GetRefObj(obj);

			// A null root leaves fullName null, and SetPropertyValue then does nothing.
			var fullName = refObj?.FullName;

			SetPropertyValue(fullName, obj, e.PropertyName);
		}


		private void SetPropertyValue(string fullName, IRefObject obj, string propertyName)
		{
			if (fullName != null && ReferenceDic.TryGetValue(fullName, out var list))
			{
				// Only this object's property with that name is updated.
				var rp = list.Find(a => a.Parent == obj && a.PropertyName == propertyName);
				if (rp != null)
					rp.Value = obj.GetPropertyValue(propertyName) as string;
			}
		}

		public void Dispose()
		{
			ReferenceDic.Clear();
			ServerHostManager.GetServerHost().PropertyChanged -= Object_PropertyChanged;
		}
	}
}
