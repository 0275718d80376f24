/*
 * Keeps an ordered list of child view models beside a name index that splits each child name into
 * a text prefix and a numeric suffix, so duplicate checks, lookups and the highest used number per
 * prefix are cheap. Adding or inserting a child whose name is not yet indexed registers it,
 * subscribes to its NameChanged so a rename moves its index entry, and lists it; removing or
 * clearing reverses those steps. Entering the index marks a child and its subtree New, and leaving
 * it marks them Deleted. The modified flag is shared with the parent chain and pushed down to
 * children when cleared.
 */
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    /// <summary>
    /// 集合列表视图模型基类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class BaseCollectionViewModel<T> : BaseViewModel, ICollectionViewModel where T : BaseViewModel
    {
        public ObservableCollection<T> ChildViewModels { get; set; } = new ObservableCollection<T>();

        /// <summary>
        /// Prefix → (suffix → child). Keys come from SplitName, so "Tag3" is stored as ["Tag"][3]
        /// and a plain "Tag" as ["Tag"][-1]; the sorted inner map keeps suffixes ascending. Because
        /// the suffix is parsed as a number, "Tag01" and "Tag1" share key 1 and count as the same
        /// name.
        /// </summary>
        private readonly Dictionary<string, SortedDictionary<long, BaseViewModel>>
            _itemsCacheDic = new Dictionary<string, SortedDictionary<long, BaseViewModel>>();

        private bool _isModify;

        /// <summary>
        /// 缓存里是否包含该名前缀和 子项数字编号
        /// </summary>
        /// <param name="front">名称前段</param>
        /// <param name="last">名称子序号</param>
        /// <returns></returns>
        private bool ItemsCacheContains(string front, long last)
        {
            //_itemsCacheDic 里是否有front 的名字
            bool flag = _itemsCacheDic.TryGetValue(front, out var value);
            // Both levels must match; a known prefix with a different suffix gives false.
            return flag && value.ContainsKey(last);
        }

        /// <summary>
        /// 添加到缓存字典中
        /// </summary>
        /// <param name="name"></param>
        /// <param name="baseViewModel"></param>
        /// <returns></returns>
        private bool ItemsCacheAdd(string name, BaseViewModel baseViewModel)
        {
            // Returns false without changing anything when the prefix already holds this suffix;
            // otherwise the child is indexed, creating the prefix bucket on first use, and its
            // subtree is marked New.
            this.SplitName(name, out var front, out var last);
            if (_itemsCacheDic.TryGetValue(front, out var value))
            {
                if (value.ContainsKey(last))
                {
                    return false;
                }
                value.Add(last, baseViewModel);
            }
            else
            {
                SortedDictionary<long, BaseViewModel> collection = new SortedDictionary<long, BaseViewModel>();
                collection.Add(last, baseViewModel);

                _itemsCacheDic.Add(front, collection);
            }
            baseViewModel.SetSelfAndChildrenState(ObjectStatus.New);
            return true;
        }

        /// <summary>
        /// 从缓存字典中移除
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool ItemsCacheRemove(string name)
        {
            this.SplitName(name, out var front, out var last);
            // Returns false when the name is not indexed; on success the removed child and its
            // subtree are marked Deleted.
            if (_itemsCacheDic.TryGetValue(front, out var value)
                && value.TryGetValue(last, out var viewModel))
            {
                value.Remove(last);

                viewModel.SetSelfAndChildrenState(ObjectStatus.Deleted);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 根据名字获取缓存里值，如果存在返回
        /// </summary>
        /// <param name="name"></param>
        /// <param name="baseViewModel"></param>
        /// <returns></returns>
        public bool TryGetValue(string name, out BaseViewModel baseViewModel)
        {
            // Null or whitespace names miss without splitting; a hit returns the child stored
            // under the exact prefix and numeric suffix.
            baseViewModel = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            this.SplitName(name, out var front, out var last);
            if (_itemsCacheDic.TryGetValue(front, out var value))
            {
                return value.TryGetValue(last, out baseViewModel);
            }
            return false;
        }

        /// <summary>
        /// 增加子节点
        /// </summary>
        /// <param name="child"></param>
        public void AddChild(T child)
        {
            if (child == null)
            {
                return;
            }
            // Parent is set before the duplicate check, so a rejected child still refers to this
            // collection while not being in ChildViewModels or the index.
            child.Parent = this;
            // Only a name not already indexed is accepted; a duplicate is dropped with no
            // subscription, no list entry and no change to the modified flag.
            if (ItemsCacheAdd(child.Name, child))
            {
                if (child.ObjectState == ObjectStatus.Deleted)
                {
                    child.SetSelfAndChildrenState(ObjectStatus.Edited);
                }
                child.NameChanged += Child_NameChanged;
                this.ChildViewModels.Add(child);

                IsModify = true;
            }
        }

        private void Child_NameChanged(object sender, NameChangedEventArgs e)
        {
            // Runs after the child's Name has changed. If the old name is indexed for a different
            // object, that entry is not the sender's and is left alone. Otherwise the entry is
            // moved: removal marks the child Deleted and re-adding marks it New, so a renamed
            // child ends up New.
            if (TryGetValue(e.OldName, out var baseViewModel) && baseViewModel != sender)
            {
                //当前对象与缓存里存储的对象不一致时直接返回
                return;
            }
            ItemsCacheRemove(e.OldName);//移除旧Name
            ItemsCacheAdd(e.NewName, sender as BaseViewModel);//添加新Name
        }

        /// <summary>
        /// 是否存在该名字的节点
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual bool ContainsName(string name)
        {
            // Null or empty gives false; other names are split the same way as stored names, so
            // "Tag01" matches an existing "Tag1".
            if (name != null && name.Length > 0)
            {
                this.SplitName(name, out var front, out var last);
                return ItemsCacheContains(front, last);
            }
            return false;
        }

        /// <summary>
        /// 名字编号的最大序号,如果不存在该名字组返回-2，存在名字组但序号无值则返回-1
        /// </summary>
        /// <param name="name">名字编号</param>
        /// <returns></returns>
        protected long GetCurrentChildrenMaxIndex(string name)
        {
            if (name == null || name.Length <= 0)
            {
                throw new ArgumentException();
            }
            // Only the prefix matters, so "Tag" and "Tag9" query the same bucket. Example: with
            // children "Tag", "Tag3" and "Tag7" the keys are -1, 3, 7 and the last, largest one is
            // 7; with only "Tag" the result is -1; an unknown prefix gives -2.
            this.SplitName(name, out var front, out _);
            if (_itemsCacheDic.TryGetValue(front, out var value) && value != null && value.Count > 0)
            {
                return value.Last().Key;
            }
            return -2L;
        }

        /// <summary>
        /// 从此集合中移除第一个匹配的对象。
        /// </summary>
        /// <param name="child"></param>
        /// <param name="isDisposed">是否同时释放child的相关对象</param>
        public bool RemoveChild(T child, bool isDisposed = true)
        {
            // Children with a null or empty name are never removed. When isDisposed is true the
            // child is disposed before the index lookup; the index removal, unsubscribing and list
            // removal then happen only if the name was indexed, and the return value says whether
            // they did.
            if (child != null && child.Name != null && child.Name.Length > 0)
            {
                if (isDisposed)
                {
                    child.Dispose();
                }
                if (ItemsCacheRemove(child.Name))
                {
                    child.SetSelfAndChildrenState(ObjectStatus.Deleted);
                    child.NameChanged -= Child_NameChanged;
                    this.ChildViewModels.Remove(child);

                    IsModify = true;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 修改状态
        /// </summary>
        public override bool IsModify
        {
            get
            {
                // Reads defer to the parent, so in a tree the root's flag is the one every node
                // reports.
                if (Parent != null)
                {
                    return Parent.IsModify;
                }
                return _isModify;
            }
            set
            {
                // True is pushed up to the parent; false is pushed down to every child instead.
                // ChangeChildrenModifyStatus then runs with the new value on every set, as a hook
                // for subclasses.
                _isModify = value;
                if (Parent != null && value)
                {
                    Parent.IsModify = value;
                }
                else if (ChildViewModels.Count > 0 && !value)
                {
                    foreach (var item in this.ChildViewModels)
                    {
                        item.IsModify = false;
                    }
                }
                ChangeChildrenModifyStatus(value);
                OnPropertyChanged(nameof(IsModify));
            }
        }

        /// <summary>
        /// 设置子项修改状态
        /// </summary>
        /// <param name="isModify"></param>
        public virtual void ChangeChildrenModifyStatus(bool isModify)
        {
        }

        /// <summary>
        /// 获取视图对应的模型对象中的子项个数
        /// </summary>
        public int Count
        {
            get { return this.ChildViewModels.Count; }
        }

        public void ClearChilds()
        {
            // Each child is marked Deleted, unsubscribed and disposed before the list and the
            // index are emptied together; the collection then counts as modified even if it was
            // already empty.
            foreach (var item in this.ChildViewModels)
            {
                item.SetSelfAndChildrenState(ObjectStatus.Deleted);
                item.NameChanged -= Child_NameChanged;
                item.Dispose();
            }
            this.ChildViewModels.Clear();
            _itemsCacheDic.Clear();
            IsModify = true;
        }

        public override void ClearMapViewModel()
        {
            // Children are unmapped first, then this node through the base implementation.
            foreach (var item in this.ChildViewModels)
            {
                item.ClearMapViewModel();
            }
            base.ClearMapViewModel();
        }

        public virtual void InsertChild(int insertIndex, T baseViewModel)
        {
            try
            {
                if (baseViewModel == null)
                {
                    return;
                }
                // Out-of-range positions are clamped: -3 becomes 0, and 10 on a list of 4 becomes
                // 4, an append.
                if (insertIndex < 0)
                {
                    insertIndex = 0;
                }
                else if (insertIndex > this.ChildViewModels.Count)
                {
                    insertIndex = this.ChildViewModels.Count;
                }
                // A duplicate name leaves the list unchanged, but Parent is still assigned
                // afterwards. Exceptions are shown to the user instead of reaching the caller.
                if (ItemsCacheAdd(baseViewModel.Name, baseViewModel))
                {
                    baseViewModel.NameChanged += Child_NameChanged;
                    this.ChildViewModels.Insert(insertIndex, baseViewModel);

                    IsModify = true;
                }
                baseViewModel.Parent = this;
            }
            catch (Exception ex)
            {
                ScadaWindowManager.ShowException(ex);
            }
        }

        protected override bool CheckNameValid(string name)
        {
            if (!base.CheckNameValid(name))
            {
                return false;
            }
            else if (Parent != null)
            {
                // A name is refused when the parent is a collection of the same child type and
                // already indexes it, using the same numeric suffix matching as ContainsName.
                if (Parent is BaseCollectionViewModel<T> parentViewModel)
                {
                    return !(parentViewModel.ContainsName(name));
                }
            }
            return true;
        }

        /// <summary>
        /// 当模型所有数据发生更改时，例如由组态转换为运行占，也需要将状态进行更行
        /// </summary>
        public override void SetSelfAndChildrenState(ObjectStatus objectStatus)
        {
            // Children are updated before this node, each recursing through its own override.
            foreach (var item in this.ChildViewModels)
            {
                item.SetSelfAndChildrenState(objectStatus);
            }
            base.SetSelfAndChildrenState(objectStatus);
        }

        public virtual List<IRefObject> GetValues()
        {
            // Every child qualifies, since BaseViewModel implements IRefObject; the result is a
            // new list.
            return this.ChildViewModels.OfType<IRefObject>().ToList();
        }

        public override void Dispose()
        {
            // base.Dispose unmaps this node and, through the ClearMapViewModel override, all
            // children; ClearChilds then marks, unsubscribes and disposes each child and sets
            // IsModify.
            base.Dispose();
            _itemsCacheDic?.Clear();
            ClearChilds();
        }
    }
}
