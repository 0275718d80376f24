/*
 * Base view model behind an editable data grid with a toolbar, where boolean flags hide individual
 * buttons. Its virtual row operations do little here: Add, Insert, BatchAdd and Import only set
 * IsModify and return true, Remove drops one child, Clear removes all rows through Remove, and
 * Export does nothing. Subclasses supply the real work. Selecting a row pushes its FullName to the
 * reference view and then runs SelectRowChanged. GetNewName builds unique names by appending a
 * counter and checking both this collection and the optional OtherCheckIfExistSameName delegate.
 */
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    public class CustomDataGridViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        /// <summary>
        /// 删除事件
        /// </summary>
        public event DelegateDelate DeleteEvent;
        /// <summary>
        /// 是否设置隐藏工具栏
        /// </summary>
        public bool HiddenToolPanel { get; set; } = false;
        /// <summary>
        /// 是否设置隐藏增加按钮
        /// </summary>
        public bool HiddenToolAddButton { get; set; } = false;
        /// <summary>
        /// 是否设置隐藏插入按钮
        /// </summary>
        public bool HiddenToolInsetButton { get; set; } = false;
        /// <summary>
        /// 是否设置隐藏导入按钮
        /// </summary>
        public bool HiddenToolInputButton { get; set; } = false;
        /// <summary>
        /// 是否设置隐藏导出按钮
        /// </summary>
        public bool HiddenToolOutPutButton { get; set; } = false;
        /// <summary>
        /// 是否设置隐藏批量增加按钮
        /// </summary>
        public bool HiddenToolBatchAddButton { get; set; } = false;
        /// <summary>
        /// 是否设置隐藏模板按钮
        /// </summary>
        public bool HiddenToolTemplateButton { get; set; } = true;
        /// <summary>
        /// 是否设置隐藏删除按钮
        /// </summary>
        public bool HiddenToolDeleteButton { get; set; } = false;
        /// <summary>
        /// 是否设置隐藏清空按钮
        /// </summary>
        public bool HiddenToolClearButton { get; set; } = true;
        /// <summary>
        /// The save button is shown by default; among the toolbar flags only the template and clear
        /// buttons start hidden.
        /// </summary>
        public bool HiddenToolSaveButton { get; set; } = false;
        /// <summary>
        /// Prefix that GetNewName falls back to when it gets a null, empty or whitespace base name.
        /// </summary>
        public string NewTagName { get; set; } = "Tag";
        public bool IsSelectMulti { get; set; } = true;
        /// <summary>
        /// 批量增加窗口类型
        /// </summary>
        public System.Type BatchAddUIType { get; set; }
        /// <summary>
        /// UI指令
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<UICommand> UICommands { get; set; } = new System.Collections.ObjectModel.ObservableCollection<UICommand>();
        /// <summary>
        /// 控制删除按钮事件
        /// </summary>
        public bool IsDeleteEnabled
        { 
            get
            {
                return _IsDeleteEnabled;
            }
            set
            {
                // Only a real change notifies: PropertyChanged is raised first, then DeleteEvent,
                // and both happen after the field is set, so their handlers already read the new
                // value.
                if (_IsDeleteEnabled != value)
                {
                    _IsDeleteEnabled = value;
                    this.OnPropertyChanged("IsDeleteEnabled");
                    if (DeleteEvent != null)
                    {
                        DeleteEvent();
                    }
                }
            }
        }
        private bool _IsDeleteEnabled { get; set; }
        /// <summary>
        /// 记录用户选择行
        /// </summary>
        public List<BaseViewModel> SelectedRows_Delete { get; set; } = new List<BaseViewModel>();
        /// <summary>
        /// 批量增加窗口类型构造函数参数
        /// </summary>
        public object[] BatchAddUIConstructorParameters { get; set; }



        public virtual void GetBatchAddUIParaMeters() { }

        private BaseViewModel _selectedRow;
        /// <summary>
        /// 用户选择的行
        /// </summary>
        public BaseViewModel SelectedRow
        {
            get
            {
                return _selectedRow;
            }
            set
            {
                if (_selectedRow != value)
                {
                    _selectedRow = value;
                    // Does nothing when no IReferenceView instance exists; a null row still sends
                    // a one-element array holding null.
                    ScadaWindowManager.GetInstance<IReferenceView>()?.Display(new string[] { SelectedRow?.FullName });
                    // The subclass hook runs before PropertyChanged, so it acts before bound
                    // controls update.
                    SelectRowChanged(_selectedRow);
                    OnPropertyChanged("SelectedRow");
                }
            }
        }
        /// <summary>
        /// 用户选择多行
        /// </summary>
        public IList SelectedRows { get; set; }

        /// <summary>
        /// 新增
        /// 子类应该重写该函数实现具体功能，并调用这个是否相应事件方法
        /// </summary>
        public virtual bool Insert(int insertIndex)
        {
            try
            {
                bool result = true;
                // The base version inserts nothing: it only sets IsModify and reports success, and
                // insertIndex is ignored.
                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 增加
        /// 子类应该重写该函数实现具体功能，并调用这个是否相应事件方法
        /// </summary>
        public virtual bool Add()
        {
            try
            {
                bool result = true;
                // Same as Insert: no row is created here, only the modified flag is raised.
                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 批量增加
        /// 子类应该重写该函数实现具体功能，并调用这个是否相应事件方法
        /// </summary>
        public virtual bool BatchAdd(BaseBatchAddViewModel batchAddViewModel, BaseViewModel referenceBaseViewModel, ref int count, Dispatcher dispatcher)
        {
            try
            {
                bool result = true;
                // count and dispatcher are left untouched here; only IsModify is set.
                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 删除
        /// 子类应该重写该函数实现具体功能，并调用这个是否相应事件方法
        /// </summary>
        /// <param name="selectedBaseViewModel">在Grid中删除的那一行所对应的ViewModel</param>
        /// <returns>是否删除成功</returns>
        public virtual bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool result = true;
                // A null row returns false and leaves IsModify unchanged.
                if (selectedBaseViewModel == null)
                {
                    result = false;
                    return result;
                }

                // The row is taken out through the inherited RemoveChild before the model is
                // marked modified.
                RemoveChild(selectedBaseViewModel, true);

                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 清空
        /// 子类应该重写该函数实现具体功能，并调用这个是否相应事件方法
        /// </summary>
        public virtual bool Clear()
        {
            try
            {
                bool result = true;
                // A null or empty list returns false without touching IsModify, so callers can
                // tell that nothing was cleared.
                if ((ChildViewModels == null) || (ChildViewModels.Count == 0))
                {
                    return false;
                }
                // Counts down so that the indices still to visit stay valid if each Remove shrinks
                // ChildViewModels. Each row goes through the virtual Remove, so overrides apply to
                // every row.
                for (int i = ChildViewModels.Count - 1; i >= 0; i--)
                {
                    Remove(ChildViewModels[i]);
                }
                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 导入
        /// 子类应该重写该函数实现具体功能，并调用这个是否相应事件方法
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public virtual bool Import(string fileName, out string error)
        {
            try
            {
                bool result = true;
                // error must be assigned because it is an out parameter; success leaves it as an
                // empty string.
                error = "";
                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 开启单元格编辑模式
        /// </summary>
        /// <param name="selectedBaseViewModel"></param>
        /// <returns></returns>
        public virtual bool Edit(BaseViewModel selectedBaseViewModel)
        {
            // The base version does nothing and always allows editing.
            return true;
        }
        /// <summary>
        /// 导出
        /// 子类应该重写该函数实现具体功能
        /// </summary>
        public virtual bool Export(string fileName, out string error)
        {
            try
            {
                bool result = true;
                // Unlike Import, Export leaves IsModify alone.
                error = "";
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 判断某一行是否可以删除，为后续提供一个接口，目前默认所有行均可删除
        /// </summary>
        /// <returns></returns>
        public virtual bool CanRemove()
        {
            return true;
        }

        /// <summary>
        /// 获取导出文件的默认文件名（格式yyyy-MM-dd）
        /// 可以重载该方法自定义文件名导出子类被导出元素的不同导出文件名
        /// </summary>
        /// <returns></returns>
        public virtual string GetDefaultExportFileName()
        {
            DateTime dt = DateTime.Now;

            // Formats today's local date as yyyy-MM-dd, ten characters with no time part and no
            // extension.
            return string.Format("{0:yyyy-MM-dd}", dt.Date);
        }
        /// <summary>
        /// 模板按钮
        /// </summary>
        public virtual void TemplateButton()
        {
        }
        /// <summary>
        /// 清空按钮
        /// </summary>
        public virtual void ClearButton()
        {
        }

        /// <summary>
        /// 用户选择某一行对应的行变换事件
        /// </summary>
        /// <param name="baseViewModel">被选中的那一行</param>
        public virtual void SelectRowChanged(BaseViewModel baseViewModel)
        {
        }

        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {

        }

        public string GetNewName(string strName, long num)
        {
            string name = strName;
            // Only the emptiness test trims, so a non-blank name is used untrimmed: " Tag" with
            // num 1 gives " Tag1".
            if (name == null || name.Trim() == "")
            {
                name = NewTagName;
            }
            try
            {
                name = string.Format("{0}{1}", name, num.ToString().Trim());
                // Tries successive numbers by recursion and passes the original strName so the
                // fallback is reapplied. With strName null, num 1, "Tag1" taken and "Tag2" free,
                // the result is "Tag2". Each taken name adds one call level.
                if (CheckExistSameName(name))
                {

                    name = GetNewName(strName, num + 1);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return name;
        }
        public virtual bool CheckExistSameName(string name)
        {
            bool result = false;
            try
            {
                // The inherited ContainsName is consulted first; the delegate is asked only when
                // the local collection has no match.
                if (ContainsName(name))
                {
                    result = true;
                }
                else if (OtherCheckIfExistSameName != null)
                {
                    if (OtherCheckIfExistSameName(name))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }
        /// <summary>
        /// Variant that tests the keys of a caller-supplied Hashtable instead of ContainsName; a
        /// null table falls straight through to the delegate. GetNewName uses only the other
        /// overload.
        /// </summary>
        public bool CheckExistSameName(Hashtable ht,string name)
        {
            bool result = false;
            try
            {
                if (ht != null && ht.Contains(name))
                {
                    result = true;
                }
                else if (OtherCheckIfExistSameName != null)
                {
                    if (OtherCheckIfExistSameName(name))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }
        /// <summary>
        /// Signature for external name checks, returning true when the name is already used. If
        /// several handlers are combined, only the last one's result counts.
        /// </summary>
        public delegate bool DelegateCheck(string name);
        /// <summary>
        /// Signature of DeleteEvent, which the IsDeleteEnabled setter raises.
        /// </summary>
        public delegate void DelegateDelate();
        /// <summary>
        /// 提供 其他地方是否存在相同名称的检查的接口
        /// </summary>
        public DelegateCheck OtherCheckIfExistSameName;

        public void ModifyTagNameHandler(string oldName, string newName)
        {
            // Null, empty or whitespace names on either side are ignored; otherwise the rename is
            // passed to the inherited FireNameChanged.
            if (string.IsNullOrEmpty(oldName) || string.IsNullOrWhiteSpace(oldName) || string.IsNullOrEmpty(newName) || string.IsNullOrWhiteSpace(newName))
            {
                return;
            }
            FireNameChanged(oldName, newName);
        }

        public string GetIOTagFrontName(string tagName)
        {
            //tag数量未知，tag名称定义未知，无法根据当前视图模型集获取，只能通过tagName进行拆分获取前面部分
            string strTagFrontName;
            long Num;
            // The inherited SplitName fills both parts; the numeric part in Num is discarded here.
            SplitName(tagName, out strTagFrontName, out Num);
            return strTagFrontName;
        }

        public long GetMaxNum(string strFrontName)
        {
            long result = GetCurrentChildrenMaxIndex(strFrontName);
            // Any negative result from GetCurrentChildrenMaxIndex becomes 0: -1 gives 0, while 7
            // gives 7.
            if (result >= 0)
            {
                return result;
            }

            return 0;
        }

        //过滤关键字颜色
        private Dictionary<string, string> _DicFilterColSources = new Dictionary<string, string>();
        public Dictionary<string, string> DicFilterColSources
        {
            get => _DicFilterColSources;
            set
            {
                // Compared by reference. Assigning a new dictionary notifies, but adding or
                // changing entries in the current one raises nothing, so bindings refresh only on
                // replacement.
                if (_DicFilterColSources != value)
                {
                    _DicFilterColSources = value;
                    OnPropertyChanged("DicFilterColSources");
                }
            }
        }

        //过滤关键字颜色
        private System.Collections.ObjectModel.ObservableCollection<KeyValuePair<string, string>> _FilterColSources = new 
            System.Collections.ObjectModel.ObservableCollection<KeyValuePair<string, string>>();
        public System.Collections.ObjectModel.ObservableCollection<KeyValuePair<string, string>> FilterColSources
        {
            get => _FilterColSources;
            set
            {
                // Same reference check; item additions and removals are reported by the
                // ObservableCollection itself.
                if (_FilterColSources != value)
                {
                    _FilterColSources = value;
                    OnPropertyChanged("FilterColSources");
                }
            }
        }
        public override void Dispose()
        {
            // Empties the selection lists rather than dropping them; SelectedRows is null until
            // something assigns it, hence the null check.
            base.Dispose();
            SelectedRows?.Clear();
            SelectedRows_Delete?.Clear();
        }
        public virtual bool JudgeIfButtonDeleteIsEnable()
        {
            // By default delete stays enabled; overrides can return false.
            return true;
        }
    }

}
