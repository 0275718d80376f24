/*
 * Grid editor for a list of AggregationStuff entries, each shown as a StuffViewModelBase row that
 * receives the same column-name list and method flag. LoadModel builds rows from the list and
 * forwards their NameChanged events through ItemNameChange; Add, Remove and Clear change rows and
 * set IsModify. SaveModel writes rows back into the same list object, in place, dropping
 * incomplete entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.DataHelper;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Helper;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class StuffsViewModelBase : CustomDataGridViewModel
    {
        private List<string> _columnNames;
        /// <summary>
        /// When true, rows are built in method mode and SaveModel also requires a MethodName.
        /// </summary>
        private bool _isMethod;
        /// <summary>
        /// 是否修改
        /// </summary>
        public override bool IsModify { get; set; }
        public List<String> ColumnNames
        {
            get
            {
                return _columnNames;
            }
            set
            {
                _columnNames = value;
            }
        }

        /// <summary>
        /// Raised with the row as sender whenever a row built by LoadModel reports a name change.
        /// </summary>
        public event EventHandler ItemNameChange;

        public StuffsViewModelBase(List<AggregationStuff> Stuffs, List<String> columnName, bool isMethod = false)
        {
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;

            // HiddenToolClearButton is assigned twice; the later value, true, is the one in
            // effect.
            HiddenToolClearButton = false;
            HiddenToolSaveButton = true;
            HiddenToolClearButton = true;
            // The model, method flag and column names are set before LoadModel because every row
            // it builds is given _columnNames and _isMethod.
            Model = Stuffs;
            _isMethod = isMethod;
            ColumnNames = columnName;
            LoadModel();
        }

        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// 新建变量
        /// </summary>
        public override bool Add()
        {
            try
            {
                bool result = true;
                //变量的显示方式为平铺，故新建一个变量不放在已选中的变量下，而放在根目录下
                var baseViewModel = CreateTagVariable(this.SelectedRow as StuffViewModelBase);
                // A null result stops here with false and IsModify unchanged.
                if (baseViewModel == null)
                {
                    Logger.Info("新增变量时,新增的变量为null，不向下执行添加");
                    return result = false;
                }
                AddChild(baseViewModel);
                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                // The catch rethrows unchanged, so any exception reaches the caller.
                throw;
            }
        }

        /// <summary>
        /// 判断是否存在同名的节点
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public override bool CheckExistSameName(string name)
        {
            foreach (StuffViewModelBase child in ChildViewModels)
            {
                // Exact, case-sensitive comparison against every row; the first match returns
                // true.
                if (child.Name == name)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 清空列表
        /// </summary>
        /// <returns></returns>
        public override bool Clear()
        {
            try
            {
                // Only rows are removed; the model list is unchanged until SaveModel rewrites it.
                base.ClearChilds();
                IsModify = true;
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 加载当前配置
        /// </summary>
        public override void LoadModel()
        {
            List<AggregationStuff> refTagVariableInfos = Model as List<AggregationStuff>;
            if (refTagVariableInfos == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            foreach (var item in refTagVariableInfos)
            {
                StuffViewModelBase refTagVariableViewModel = new StuffViewModelBase(this, item, _columnNames, _isMethod);
                refTagVariableViewModel.NameChanged += NameChange;
                AddChild(refTagVariableViewModel);
            }
        }
        /// <summary>
        /// 重新加载数据
        /// </summary>
        public void Reload()
        {
            // Current rows are discarded and rebuilt from the model list, so row edits not yet
            // written by SaveModel are lost; IsModify is left as it was.
            base.ClearChilds();
            LoadModel();
        }
        /// <summary>
        /// 删除变量
        /// </summary>
        /// <param name="selectedBaseViewModel"></param>
        /// <returns></returns>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool result = true;
                // A null selection returns false without touching rows or IsModify.
                if (selectedBaseViewModel == null)
                    return result = false;
                base.RemoveChild(selectedBaseViewModel, true);
                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 保存当前配置
        /// </summary>
        public override void SaveModel()
        {
            List<AggregationStuff> refTagVariableInfos = Model as List<AggregationStuff>;

            if (refTagVariableInfos == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // The caller's list is cleared and refilled in place, so other holders of the same
            // list see the saved result.
            refTagVariableInfos.Clear();
            foreach (var item in base.ChildViewModels)
            {
                // Each row saves into its model before the filters run, so a skipped entry is
                // still updated but left out of the list.
                item.SaveModel();
                var model = item.Model as AggregationStuff;
                if (string.IsNullOrEmpty(model.ColumnName))
                    continue;
                // In method mode an entry also needs a MethodName, e.g. ColumnName "A" with an
                // empty MethodName is skipped.
                if (_isMethod&&string.IsNullOrEmpty(model.MethodName))
                    continue;
                refTagVariableInfos.Add(model);
            }
        }
        /// <summary>
        /// 创建变量
        /// </summary>
        /// <param name="refTagVariableViewModel"></param>
        /// <returns></returns>
        protected virtual StuffViewModelBase CreateTagVariable(StuffViewModelBase refTagVariableViewModel)
        {
            try
            {
                // The name is GetNewName with prefix Stuff and one more than GetMaxNum's result,
                // e.g. 4 when GetMaxNum returns 3.
                string name = base.GetNewName("Stuff", base.GetMaxNum("Stuff") + 1L);
                StuffViewModelBase newBaseViewModel = new StuffViewModelBase(this, new AggregationStuff()
                {
                    Name=name
                },_columnNames, _isMethod);
                base.AddChild(newBaseViewModel);
                return newBaseViewModel;
            }
            catch (Exception)
            {

                throw;
            }
        }

        protected void NameChange(object sender, NameChangedEventArgs e)
        {
            // With no subscribers the null-conditional invoke simply raises nothing.
            ItemNameChange?.Invoke(sender, e);
        }
    }
}
