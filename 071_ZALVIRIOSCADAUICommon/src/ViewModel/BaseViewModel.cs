/*
 * Base view model for tree nodes: each node has a name, a parent link, an object state and a
 * modified flag, and unless IsModelMap is false it is registered in a shared map under a
 * process-wide unique id. Renaming runs in a fixed order: the new name is validated, the user may
 * be shown which references the rename affects and can cancel, then the name is stored,
 * NameChanged lets the parent collection re-index it, and the reference service replaces the old
 * name under the parent's path. The modified flag is read from the root and set upward from any
 * node. Properties can also be read and written by name.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Threading;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    public abstract class BaseViewModel : UIModel, IRefObject
    {
        /// <summary>
        /// New nodes start as Edited until a collection marks them New or Deleted.
        /// </summary>
        private ObjectStatus _objectState = ObjectStatus.Edited;

        /// <summary>
        /// 加载模型
        /// </summary>
        public abstract void LoadModel();

        /// <summary>
        /// 保存模型
        /// </summary>
        public abstract void SaveModel();

        /// <summary>
        /// Object 在系统中的状态
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ObjectStatus ObjectState
        {
            get
            {
                return _objectState;
            }
            set
            {
                if (_objectState == value) return;

                _objectState = value;
                OnPropertyChanged(nameof(ObjectState));
            }
        }

        /// <summary>
        /// 需要设置为True的对象如变量creator ,folder 
        /// </summary> 
        protected virtual bool IsModelMap { get; set; } = true;

        /// <summary>
        /// 对象是否克隆对象，是克隆对象不添加到map，并且不参与查询过滤
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsClone { get; set; }

        /// <summary>
        /// Shared by all instances; Interlocked.Increment makes ids start at 1 and never repeat,
        /// even across threads.
        /// </summary>
        private static long _mapIdCounter;

        /// <summary>
        /// 对象地图Id，唯一索引。在ViewModel初始化时赋予一个唯一值
        /// </summary>
        public long MapId { get; private set; }

        /// <summary>
        /// 在此GenerateMapId生成一个新的值
        /// </summary>
        public void GenerateMapId()
        {
            // When IsModelMap is false the node gets no id, so MapId stays 0, and it is not added
            // to the map. The constructor calls this, so an override of IsModelMap is read before
            // any derived constructor body runs. Calling it again issues a fresh id and adds the
            // node to the map again.
            if (IsModelMap)
            {
                 MapId =Interlocked.Increment(ref _mapIdCounter);
                _viewModelManager = ScadaWindowManager.GetViewModelMap();
                _viewModelManager?.Add(this);
            }
        }

        /// <summary>
        /// 抽象的结点map管理
        /// </summary>
        protected IViewModelMap _viewModelManager;

        /// <summary>
        /// 动态绑定节点时使用动态的Model进行绑定
        /// </summary>
        private object _model;
        /// <summary>
        /// UI节点的Model
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public object Model
        {
            get
            {
                return this._model;
            }
            set
            {
                this._model = value;
            }
        }

        /// <summary>
        /// 结点名称改变事件
        /// </summary>
        public event EventHandler<NameChangedEventArgs> NameChanged;

        private string _name;
        /// <summary>
        /// 名称
        /// </summary>
        public virtual string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                // Same or invalid names are ignored. The influence check runs while FullName still
                // holds the old name and is skipped on the first naming, when the old name is null
                // or empty; if the user cancels, nothing changes.
                if (value != _name && CheckNameValid(value))
                {
                    string oldName = _name;
                    if (!string.IsNullOrEmpty(_name) && !RenameInfluence(FullName))
                    {
                        return;
                    }
                    _name = value;
                    IsModify = true;
                    // Listeners run after _name is updated, so a parent collection can use
                    // e.OldName and e.NewName to move its index entry; Replace then rewrites
                    // references.
                    FireNameChanged(oldName, _name);
                    OnPropertyChanged(nameof(Name));
                    Replace(oldName, _name);
                }
            }
        }



        public virtual void Replace(string oldName, string newName)
        {
            // Only mapped nodes with a parent rewrite references, scoped by the parent's FullName;
            // if no reference service is available, nothing happens.
            if (this.IsModelMap && this.Parent != null)
            {
                 string paraentPath = Parent?.FullName;

                IReferenceAccess referenceAccess = ScadaWindowManager.GetInstance<IReferenceAccess>();
                referenceAccess?.Replace(oldName, newName, paraentPath);
            }
        }

        private BaseViewModel _parent;
        /// <summary>
        /// 当前节点的父节点
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public virtual BaseViewModel Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
            }
        }
        /// <summary>
        /// 所属模块的根对象：最上层父节点的模型（模型不是IBaseObject时为null）
        /// </summary>
        public IBaseObject ModuleRoot()
        {
            // Walks up to the topmost ancestor, or this node, and returns its Model when that is
            // an IBaseObject, otherwise null.
            BaseViewModel root = this;
            while (root.Parent != null)
            {
                root = root.Parent;
            }
            return root.Model as IBaseObject;
        }

        /// <summary>
        /// 节点的路径
        /// </summary>
        public virtual string FullName
        {
            // Dot-joined path of non-empty names; e.g. parent "Station" with child "Pump1" gives
            // "Station.Pump1", and a parent with an empty name contributes nothing.
            get { return JoinNoNullOrEmpty(".", Parent?.FullName, Name); }
        }

        private string _toolTip;
        /// <summary>
        /// 节点显示时的Tooltip
        /// </summary>
        public string ToolTip
        {
            get
            {
                // Falls back to Name when no tooltip is set or it is empty.
                if (!string.IsNullOrEmpty(_toolTip))
                {
                    return _toolTip;
                }
                else
                {
                    return Name;
                }
            }
            set
            {
                if (value != _toolTip)
                {
                    _toolTip = value;
                    OnPropertyChanged(nameof(ToolTip));
                }
            }
        }

        private ObservableCollection<CustomMenuItemModel> _contextMenu;
        /// <summary>
        /// 显示在DiagramEditor中时的MenuItem
        /// </summary>
        public ObservableCollection<CustomMenuItemModel> ContextMenu
        {
            get
            {
                // Created on first read, so the getter never returns null.
                return _contextMenu ?? (_contextMenu = new ObservableCollection<CustomMenuItemModel>());
            }
            set
            {
                if (_contextMenu != value)
                {
                    _contextMenu = value;
                    OnPropertyChanged(nameof(ContextMenu));
                }
            }
        }

        /// <summary>
        /// 增加右键方法
        /// </summary>
        /// <param name="menuItemModel"></param>
        public void AddContextMenu(CustomMenuItemModel menuItemModel)
        {
            if (menuItemModel == null)
            {
                return;
            }
            this.ContextMenu.Add(menuItemModel);
        }

        /// <summary>
        /// 增加右键方法
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="excuteMethod"></param>
        /// <param name="canExecuteMethod"></param>
        public void AddContextMenu(string displayName, IconType iconType, DelegateCommand excuteMethod, Func<bool> canExecuteMethod)
        {
            // Wraps the command and its can-execute delegate in a UICommand captioned displayName
            // and shown with iconType.
            UICommand uicommand = new UICommand(excuteMethod, canExecuteMethod, null, displayName);
            uicommand.IconType = iconType;
            CustomMenuItemModel item = new CustomMenuItemModel()
            {
                Command = uicommand
            };
            this.ContextMenu.Add(item);
        }

        /// <summary>
        /// 对象修改状态
        /// </summary>
        public override bool IsModify
        {
            get
            {
                // Reads go to the parent, so the root's flag answers for the whole tree; setting
                // true also sets every ancestor.
                if (Parent != null)
                {
                    return Parent.IsModify;
                }

                return base.IsModify;
            }
            set
            {
                base.IsModify = value;
                if (this.Parent != null && value)
                {
                    this.Parent.IsModify = value;
                }
                OnPropertyChanged(nameof(IsModify));
            }
        }

        /// <summary>
        /// 初始化字段属性
        /// </summary>
        public BaseViewModel()
        {
            GenerateMapId();
        }

        /// <summary>
        /// 结点名称变化时触发的事件
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        protected void FireNameChanged(string oldName, string newName)
        {
            NameChanged?.Invoke(this, new NameChangedEventArgs(oldName, newName));
        }

        /// <summary>
        /// 拆分名称,前段和后段分割，后段为序号，如没有则赋予-2，如果前后分割，则返回是否存在前段名称的，如果有的话，后面数值赋给last
        /// </summary>
        /// <param name="name"></param>
        /// <param name="front"></param>
        /// <param name="last"></param>
        /// <returns></returns>
        public bool SplitName(string name, out string front, out long last)
        {
            // Scans back over trailing ASCII digits. "Valve12" gives front "Valve", last 12 and
            // true; "Valve" gives "Valve", -1, false; "42" gives "", 42, true; null gives "", -2,
            // false. A digit run too long for a long makes TryParse fail, leaving last at 0 and
            // returning false.
            front = string.Empty;
            last = -2L;
            if (name == null)
            {
                return false;
            }

            int i;
            for (i = name.Length - 1; i >= 0 && (name[i] >= '0' && name[i] <= '9'); i--)
            {
            }

            front = name.Substring(0, i + 1);
            string tmpLast = name.Substring(i + 1);
            if (tmpLast.Length <= 0)
            {
                last = -1L;
                return false;
            }

            return long.TryParse(tmpLast, out last);
        }

        /// <summary>
        /// 校验名字是否符合规则
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        protected virtual bool CheckNameValid(string name)
        {
            return NameValidationHelper.IsValidName(name);
        }

        /// <summary>
        /// 根据模型对象在集合中的序号，在map集合中删除该对象。
        /// </summary>
        public virtual void ClearMapViewModel()
        {
            RemovethisFromViewModelManager();
        }

        public void RemovethisFromViewModelManager()
        {
            // Only nodes that registered in GenerateMapId have a manager to be removed from.
            _viewModelManager?.Remove(this);
        }

        /// <summary>
        /// 替换字符串分隔符
        /// </summary>
        /// <param name="separator">分隔符</param>
        /// <param name="value">替换的字符串集合</param>
        /// <returns></returns>
        protected string JoinNoNullOrEmpty(string separator, params string[] value)
        {
            // Null and empty parts are skipped, so no leading, trailing or doubled separators
            // appear; a null array returns null.
            if (value == null)
            {
                return null;
            }

            List<string> list = new List<string>();
            foreach (var t in value)
            {
                if (!string.IsNullOrEmpty(t))
                {
                    list.Add(t);
                }
            }

            string path = string.Join(separator, list);
            return path;
        }

        /// <summary>
        /// 获取Model中指定类型的第一个实例
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T FindSpecifyInstanceWithParent<T>() where T : BaseViewModel
        {
            // Starts from the parent, so this node itself is never returned even if it is a T; the
            // nearest matching ancestor wins.
            BaseViewModel parent = this;
            while (parent.Parent != null)
            {
                if (parent.Parent is T)
                {
                    return parent.Parent as T;
                }
                parent = parent.Parent;
            }
            return null;
        }

        /// <summary>
        /// 获取属性值，通过GetPropertyGetter方法快速获取比反射速度快N倍
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public virtual object GetPropertyValue(string propertyName)
        {
            // Lookup order: a property found by DynamicEmitCalls, read through its compiled getter
            // with reflection as the fallback if that getter throws; if no property matches, a
            // field of that name; otherwise null.
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }
            var modelDeclaringType = this.GetType();
            PropertyInfo property = DynamicEmitCalls.GetPropertyInfo(modelDeclaringType, propertyName);
            if (Equals(property, null))
            {
                return DynamicEmitCalls.GetFieldInfo(modelDeclaringType, propertyName)?.GetValue(this);
            }
            try
            {
                return DynamicEmitCalls.GetPropertyGetter(property)(this);
            }
            catch
            {
                return property.GetValue(this, null);
            }
        }

        /// <summary>
        /// 设置属性值，设置方法变得传统方法，不过也比反射快N倍
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual bool SetPropertyValue(string propertyName, object value)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return false;
            }
            // Only properties that Type.GetProperty finds can be set; a missing one returns false,
            // while exceptions from the setter itself reach the caller.
            PropertyInfo property = this.GetType().GetProperty(propertyName);
            if (Equals(property, null))
            {
                return false;
            }
            DynamicEmitCalls.GetPropertySetter(property)(this, value);
            return true;
        }

        /// <summary>
        /// 当模型所有数据发生更改时，例如由组态转换为运行占，也需要将状态进行更行
        /// </summary>
        public virtual void SetSelfAndChildrenState(ObjectStatus objectStatus)
        {
            // Base case for the recursive override in collections; only this node's ObjectState
            // changes.
            this.ObjectState = objectStatus;
        }

        /// <summary>
        /// 影响评估
        /// </summary>
        /// <param name="fullName">影响的对象</param>
        /// <returns></returns>
        public bool RenameInfluence(string fullName)
        {
            // Returns true, letting the rename proceed, whenever there is nothing to show.
            if (string.IsNullOrEmpty(fullName))
            {
                return true;
            }
            var allObjects = ScadaWindowManager.GetInstance<IReferenceAccess>().GetAllRefObjects();
            if (allObjects == null || allObjects.Count <= 0)
            {
                return true;
            }
            // The node itself and every descendant path are checked: for "Station.Pump1" the key
            // "Station.Pump1.Speed" is included but "Station.Pump10" is not, because of the
            // trailing dot.
            List<string> refNames = new List<string>
            {
                fullName
            };
            foreach (var item in allObjects)
            {
                if (item.Key.StartsWith(fullName + "."))
                {
                    refNames.Add(item.Key);
                }
            }
            if (refNames.Count <= 0)
            {
                return true;
            }
            var refObjList = ScadaWindowManager.GetInstance<IReferenceAccess>().GetRefObjects(refNames);
            if (refObjList == null || refObjList.Count <= 0)
            {
                return true;
            }
            Dictionary<string, IRefObject> resultRefObjs = new Dictionary<string, IRefObject>();
            // Each referenced name is looked up in allObjects to pair it with its object for the
            // dialog.
            foreach (var item in refObjList)
            {
                resultRefObjs.Add(item.Key, allObjects[item.Key]);
            }
            if (resultRefObjs.Count <= 0)
            {
                return true;
            }
            IReferenceRenameView referenceRenameView = ScadaWindowManager.GetInstance<IReferenceRenameView>();

             referenceRenameView.DisplayReNameInfluence(fullName, resultRefObjs);

            // Only an explicit false from the dialog cancels the rename; any other result lets it
            // continue.
            var diagReuslt = ScadaWindowManager.ShowWindow(referenceRenameView.GetMellariaWindowSetting());
            if (diagReuslt == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 释放 viewmodel的对象资源
        /// </summary>
        public override void Dispose()
        {
            // Unmapping goes through the virtual ClearMapViewModel, so a collection also unmaps
            // its children here.
            base.Dispose();

            ClearMapViewModel();

            _contextMenu?.Clear();
            _contextMenu = null;
        }
    }
}
