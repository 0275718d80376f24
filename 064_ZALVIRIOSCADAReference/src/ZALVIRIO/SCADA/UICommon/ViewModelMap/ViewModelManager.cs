/*
 * Caches, for each registered view model, the reference properties it owns, and keeps that cache
 * current as the view models change. Add subscribes to a view model's PropertyChanged and stores
 * the properties RefAnalyser finds. When a reference property is pointed at another object, the
 * change handler regroups the owner's entry. GetViewModelList and GetViewModels read the cache in
 * MapId order and also drop all but the last of any view models sharing a FullName.
 * ClearDeletedViewModels and Remove shrink the cache, and Remove also detaches the handler that
 * Add attached.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Reference;
using System.Linq;
using System.Text;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.ComponentModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.Reference.Utility;

namespace ZALVIRIO.SCADA.UICommon.ViewModelMap
{
    /// <summary>
    /// 视图模型管理类
    /// </summary>
    class ViewModelManager : IViewModelMap
    {
        /// <summary>
        /// 根据fullName查找相应的viewmodel
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        public BaseViewModel SearchViewModel(string fullName)
        {
            // Linear scan; when several view models share a FullName, the first one met in
            // dictionary order is returned.
            foreach (var item in RefCaches)
            {
                if (item.Key.FullName == fullName)
                {
                    return item.Key;
                }
            }
            return null;
        }

        /// <summary>
        /// 维护引用缓存数据.根据整个ScadaProject是否为Delete-侦测以维护缓存。
        /// </summary>
        /// <param name="moduleRoot">IScadaModuleRoot：各业务节点的根</param>
        public void ClearDeletedViewModels(BaseViewModel moduleRoot)
        {
            // Matches are copied to a list first, because removing entries from the dictionary
            // while enumerating it would throw.
            List<KeyValuePair<BaseViewModel, List<RefProperty>>> deleteList = RefCaches
                .Where(kv => kv.Key.ObjectState == SCADA.Common.Object.ObjectStatus.Delete && 
                    ZALVIRIO.SCADA.Reference.Utility.Extensions.GetRoot(kv.Key) == moduleRoot).ToList();
            foreach (var key in deleteList)
            {
                RefCaches.Remove(key.Key);
            }
        }

        /// <summary>
        /// The key is the owning view model; the value is its reference properties, which may be
        /// null.
        /// </summary>
        public Dictionary<BaseViewModel, List<RefProperty>> RefCaches { get; } = new Dictionary<BaseViewModel, List<RefProperty>>();

        /// <summary>
        /// 添加一个viewmodel到管理类中
        /// </summary>
        /// <param name="baseViewModel"></param>
        public void Add(BaseViewModel baseViewModel)
        {
            if (baseViewModel == null) return;

            // Detaching before attaching keeps a single subscription per view model, however often
            // Add is called.
            baseViewModel.PropertyChanged -= BaseViewModel_PropertyChanged;
            baseViewModel.PropertyChanged += BaseViewModel_PropertyChanged;

            ReferenceAttribute refAttr;
            // Types carrying ReferenceAttribute are only subscribed, never cached.
            if (RefAnalyser.HasAttribute(baseViewModel.GetType(), out refAttr))
            {
                return;
            }
            string errorString;
            var newRefs = RefAnalyser.InitRefPropertys(baseViewModel, out errorString);
            List<RefProperty> oldRefs;
            // When an entry already exists, only the properties hosted by objects of exactly this
            // view model's type are replaced, and properties of other hosts in the same list stay.
            // The list is changed in place, so anything holding it sees the update.
            if (newRefs != null && RefCaches.TryGetValue(baseViewModel, out oldRefs) && oldRefs != null)
            {
                //模型已经重建（原因少量的模型操作函数可能不会改变模型的具体值，就不会通过finishedset改变viewmodel.rebuildcount的值，就需要通过其他方式明确一般viewmodel的重建），
                //这里需要将对象先删除，再添加新字典项（重建系统使用了cvm.addchild,实际上并没有真的重建viewmodel），
                oldRefs.RemoveAll(item => item.GetHostRefObject().GetType() == baseViewModel.GetType());
                oldRefs.AddRange(newRefs);
                return;
            }
            // An existing entry is kept when newRefs is null; an entry holding a null list is
            // replaced by the new list.
            if (newRefs == null && RefCaches.ContainsKey(baseViewModel)) return;
            RefCaches[baseViewModel] = newRefs;
        }

        void BaseViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var baseViewModel = sender as BaseViewModel;
            // These bookkeeping properties never change a reference, so they are skipped.
            if(e.PropertyName == "IsModify" || e.PropertyName == "ObjectState"
                || e.PropertyName == "Name" || e.PropertyName == "Parent" || baseViewModel == null)
            {
                return;
            }
            //没引用属性的时间不关注
            var refViewModel = RefAnalyser.GetRefObj(baseViewModel) as BaseViewModel;
            if( refViewModel == null) return;
            List<RefProperty> refProperties;
            if (RefCaches.TryGetValue(refViewModel, out refProperties) && refProperties != null)
            {
                // Groups the owner's flat property list by host view model, so a target's group
                // can be removed or added before the map is flattened back.
                Dictionary<BaseViewModel, List<RefProperty>> viewModels = RefAnalyser.ConvertRefProperties<BaseViewModel>(refProperties);
                object refObj = null;
                bool needSave = false;
                List<RefProperty> refPropertyList;
                if (viewModels.TryGetValue(baseViewModel, out refPropertyList))
                {
                    RefProperty refProperty = refPropertyList.FirstOrDefault(i => i.PropertyName == e.PropertyName);
                    if (refProperty == null) return;//没有引用属性的数据不做管理
                    //有引用属性的viewmodel如果是修改过引用（换成其他引用），就要把原来的引用去掉
                    if (refProperty.Value != null)
                    {
                        BaseViewModel oldRefVM = refProperty.Value as BaseViewModel;
                        if (oldRefVM != null && viewModels.ContainsKey(oldRefVM))
                        {
                            viewModels.Remove(oldRefVM);
                            needSave = true;
                        }
                    }
                    refObj = baseViewModel.GetPropertyValue(e.PropertyName);
                    refProperty.Value = refObj;
                }

                ReferenceAttribute refAttr;
                // Only a new target whose type carries ReferenceAttribute gets its own group,
                // holding every property GetAllRefProperties collects from refP.
                if (refObj != null && RefAnalyser.HasAttribute(refObj.GetType(), out refAttr))
                {
                    // First throws if the sender has no property of this name in the converted
                    // map.
                    RefProperty refP = viewModels[baseViewModel].First(item => item.PropertyName == e.PropertyName);
                    List<RefProperty> refPs = new List<RefProperty>();
                    RefAnalyser.GetAllRefProperties(refP, refPs);
                    // An existing entry for the new target is replaced with the freshly collected
                    // properties.
                    viewModels[refObj as BaseViewModel] = refPs;
                    needSave = true;
                }
                // The cache entry is rebuilt from the grouped map only when a group was removed or
                // added.
                if (needSave)
                {
                    RefCaches[refViewModel] = RefAnalyser.ConvertRefPropertyDic(viewModels);
                }
            }
        }

        /// <summary>
        /// 获得管理类中所有的viewmodel的fullname
        /// </summary>
        /// <returns></returns>
        public List<BaseViewModel> GetViewModelList()
        {
            List<BaseViewModel> returnVMs = new List<BaseViewModel>();
            Dictionary<string, List<BaseViewModel>> dicViewModels = new Dictionary<string, List<BaseViewModel>>();
            // Ordering by MapId decides which duplicate counts as the last one below; OrderBy is
            // stable, so ties keep dictionary order.
            foreach (var item in RefCaches.OrderBy(item => item.Key.MapId))
            {
                string name = item.Key.FullName;
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }
                
                try
                {
                    returnVMs.Add(item.Key);
                    dicViewModels.AddKeyValue(name, item.Key);
                }
                catch (Exception)
                {
                }
            }
            // For each FullName held by more than one view model, all but the last in MapId order
            // are removed from RefCaches. For example, two "Area1" entries with MapId 3 and 7 keep
            // only 7, although the returned list still contains both.
            foreach (var item in dicViewModels)
            {
                if (item.Value.Count <= 1) continue;
                for (int i = 0; i < item.Value.Count - 1; i++ )
                {
                    RefCaches.Remove(item.Value[i]);
                }
            }

            return returnVMs;
        }

        /// <summary>
        /// 获得管理类中所有的viewmodel，key"fullname+类型第一层名字（每个节点的原始类型）" "end不另算" 
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, BaseViewModel> GetViewModels()
        {
            Dictionary<string, BaseViewModel> returnVMs = new Dictionary<string, BaseViewModel>();
            //按先后顺序存储，是因为顺序影响查找功能，而且显示的时候没有问题。
            //比如GetViewModels中允许有AreaVM类型的MessageSetConfig.ID = "边界监控"同名实例互为重写
            Dictionary<string, List<BaseViewModel>> dicViewModels = new Dictionary<string, List<BaseViewModel>>();
            foreach (var item in RefCaches.OrderBy(item => item.Key.MapId))
            {
                string name = item.Key.FullName;
                if (string.IsNullOrWhiteSpace(name))
                {
                    continue;
                }
                try
                {
                    // The indexer overwrites, so the dictionary ends with the same
                    // last-in-MapId-order view model that stays in RefCaches below.
                    returnVMs[name] = item.Key;
                    dicViewModels.AddKeyValue(name, item.Key);
                }
                catch (Exception)
                {
                }
            }
            //如果配置错导致出现多个重复vm，取最后的一个，其余的要在RefCaches中移除防止保存。
            //这是解决因名字相同而生成的一个VM无法保存其他VM的问题，不能解决子节点没有完全替换成新的VM的保存问题，比如A1中有2个VM之前一个子节点没保存。就会出问题。
            foreach (var item in dicViewModels)
            {
                if (item.Value.Count <= 1) continue;
                for (int i = 0; i < item.Value.Count - 1; i++)
                {
                    RefCaches.Remove(item.Value[i]);
                }
            }
            return returnVMs;
        }

        /// <summary>
        /// 移除一个viewmodel
        /// </summary>
        /// <param name="baseViewModel"></param>
        /// <returns></returns>
        public bool Remove(BaseViewModel baseViewModel)
        {
            // The handler is detached even when the view model is not a key, so it stops updating
            // the cache either way.
            baseViewModel.PropertyChanged -= BaseViewModel_PropertyChanged;
            return RefCaches.Remove(baseViewModel);
        }

        /// <summary>
        /// Debug dump: the command "RefCaches" returns one text block per cache entry, and any
        /// other command returns null.
        /// </summary>
        public object GetTestObject(string command)
        {
            if (command == "RefCaches")
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in RefCaches)
                {
                    string fn = item.Key.FullName;
                    // A blank name gets "*" plus the type name, so the entry can still be told
                    // apart.
                    if (string.IsNullOrWhiteSpace(fn))
                    {
                        fn = fn + "*" + item.Key.GetType().FullName;
                    }
                    if (item.Value == null)
                    {
                        sb.AppendLine(string.Format("[{0}] ({1})   Null <{2}>", fn, item.Key.ObjectState,item.Key?.GetType().FullName));
                        sb.AppendLine("Parent: " + item.Key.Parent?.GetType().FullName);
                        sb.AppendLine();
                    }
                    else
                    {
                        for (int i = 0; i < item.Value.Count; i++)
                        {
                            RefProperty refProperty = item.Value[i];
                            // The first property shares the header line, and later ones are
                            // indented with dashes as long as the name; an empty list prints only
                            // the Parent line.
                            if (i == 0)
                            {
                                sb.AppendLine(string.Format("[{0}] ({1})  {2} <{3}>", fn, item.Key.ObjectState, refProperty.Display(), item.Key?.GetType().FullName));            
                            }
                            else
                            {
                                sb.AppendLine(string.Empty.PadRight(fn.Length, '-') + "    " + refProperty.Display());
                            }
                        }
                        sb.AppendLine("Parent: <" + item.Key.Parent?.GetType().FullName + ">");
                        sb.AppendLine();
                    }
                }
                return sb.ToString();
            }
            else
            {
                return null;
            }
        }
    }
}
