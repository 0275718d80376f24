/*
 * Represents one recipe element as an editable grid row holding its name, data type, linked tag
 * and description, and copies these to and from an Element model through LoadModel and SaveModel.
 * The data type is chosen from a fixed type-to-label table. Changing it on an already loaded row
 * converts this element's value in every record of the parent recipe. Per-record values live in
 * RecordViewModel lists indexed by this row's position among its ElementsViewModel siblings, and
 * ChangeDataType and GetValues both reach them through Parent and the parent's RecipeViewModel.
 * Tag linking opens a browser filtered by the data type and asks before reusing a tag another
 * element already links.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Recipe;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;
using System;
using System.Collections.Generic;


namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    /// <summary>
    /// 配方成分视图
    /// </summary>
    public class ElementViewModel : BaseCustomDataGridRow
    {
        #region 属性

        /// <summary>
        /// 选择关联变量命令
        /// </summary>
        public UICommand ChooseTagPathUICommand
        {
            // Created in the constructor and bound to the tag column's choose and delete buttons;
            // Dispose sets both to null.
            get; set;
        }
        /// <summary>
        /// 删除关联变量命令
        /// </summary>
        public UICommand DeleteTagPathUICommand
        {
            get; set;
        }

        /// <summary>
        /// 数据类型
        /// </summary>
        private Type _dataType = null;

        /// <summary>
        /// 参数名称
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "名称", "Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                if (base.Name != value)
                {
                    base.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 数据类型列表
        /// </summary>
        private Dictionary<Type, string> _dicDataType = new Dictionary<Type, string>();
        /// <summary>
        /// 数据类型列表
        /// </summary>
        public Dictionary<Type, string> DicDataType
        {
            get
            {
                return this._dicDataType;
            }
            set
            {
                if (this._dicDataType != value)
                {
                    this._dicDataType = value;
                    OnPropertyChanged("DicDataType");
                }
            }
        }

        /// <summary>
        /// 数据类型
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboBox, "数据类型", "DataType", ComboBoxItemSource = "DicDataType", ComboBoxTxtDataSource = "DataTypeText")]
        public Type DataType
        {
            get
            {
                return _dataType;
            }

            set
            {
                if (_dataType != value)
                {
                    // The old value is captured before the field changes so that the first
                    // assignment, coming from null, can be recognised.
                    Type oldValue = _dataType;
                    _dataType = value;
                    //如果为初始化赋值,那么不进行变换和校验
                    if (oldValue != null)
                    {
                        ChangeDataType(value);
                    }

                    OnPropertyChanged("DataType");
                    this.IsModify = true;
                }

                // Runs even when the type is unchanged, keeping the label in step. The type must
                // be one of the keys UpdateDicDataType adds, which is why LoadModel fills the
                // table before assigning DataType.
                DataTypeText = DicDataType[_dataType];
            }
        }

        /// <summary>
        /// 数据类型文本
        /// </summary>
        private string _dataTypeText;
        /// <summary>
        /// 数据类型文本
        /// </summary>
        public string DataTypeText
        {
            get
            {
                return _dataTypeText;
            }
            set
            {
                if (_dataTypeText != value)
                {
                    _dataTypeText = value;
                    OnPropertyChanged("DataTypeText");
                }
            }
        }


        /// <summary>
        /// 关联的变量
        /// </summary>
        private string _linkTagFullName;
        /// <summary>
        /// 关联的变量
        /// </summary>
        [Reference("关联变量", false)]
        [CustomDatagridCol(ColumnType.Tag, "关联变量", "LinkTagFullName", ChooseButtonCommand = "ChooseTagPathUICommand", DeleteButtonCommand = "DeleteTagPathUICommand", MinWidth = 200)]
        public string LinkTagFullName
        {
            get
            {
                return _linkTagFullName;
            }

            set
            {
                if (_linkTagFullName != value)
                {
                    _linkTagFullName = value;
                    OnPropertyChanged("LinkTagFullName");
                    this.IsModify = true;
                }
            }
        }
        /// <summary>
        /// 参数描述
        /// </summary>
        private string _description;
        /// <summary>
        /// 参数描述
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "描述", "Description", MinWidth = 200)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    this.IsModify = true;
                }
            }
        }
        /// <summary>
        /// 临时字段
        /// </summary>
        private string _tmpProperty;
        /// <summary>
        /// 临时字段
        /// </summary>
        public string TmpProperty
        {
            get { return _tmpProperty; }
            set
            {
                if (this._tmpProperty != value)
                {
                    _tmpProperty = value;
                    OnPropertyChanged("TmpProperty");
                }
                // Marks the row as modified on every assignment, even when the text is the same.
                this.IsModify = true;
            }
        }

        /// <summary>
        /// 检查当前名称是否合法
        /// </summary>
        /// <param name="name">检查的名称</param>
        /// <returns>检查结果</returns>
        protected override bool CheckNameValid(string name)
        {
            if (!base.CheckNameValid(name))
            {
                return false;
            }

            // Beyond the base check, a name already used by a sibling in the same
            // ElementsViewModel is rejected.
            if (Parent is ElementsViewModel)
            {
                ElementsViewModel parent = Parent as ElementsViewModel;
                if (parent.CheckExistSameName(name))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region 命令
        /// <summary>
        /// 选择关联变量命令执行
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object ChooseLinkTag(params object[] parameters)
        {
            try
            {
                //分类过滤
                ValueEnum valueEnum;

                // The tag browser filter follows the data type. Boolean asks for switch tags,
                // String for string tags and DateTime for date tags, and every other type in the
                // table, which is numeric, asks for digit or float tags.
                if (DataType == typeof(bool))
                {
                    valueEnum = ValueEnum.Internal_Value | ValueEnum.Basic_Type | ValueEnum.Switch_Type;
                }
                else if (DataType == typeof(string))
                {
                    valueEnum = ValueEnum.Internal_Value | ValueEnum.Basic_Type | ValueEnum.StringValue;
                }
                else if (DataType == typeof(DateTime))
                {
                    valueEnum = ValueEnum.Internal_Value | ValueEnum.Basic_Type | ValueEnum.DateValue;
                }
                else
                {
                    valueEnum = ValueEnum.Internal_Value | ValueEnum.Basic_Type | ValueEnum.Digit | ValueEnum.Float;
                }

                // The browser offers OPC and recipe tags, starting from the current link. An empty
                // result means nothing was chosen, and the link is kept.
                string value = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType> { ModuleType.OPC, ModuleType.Recipe }, LinkTagFullName, null, valueEnum, false);

                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }

                // If another element already links the same tag, confirmation is needed, and
                // declining leaves the current link unchanged.
                if (JudgelLinkTagFullNameExit(value))
                {
                    if (ScadaWorkbenchManager.AskQuestion(string.Format("已关联变量{0}，是否继续关联", value), "提示"))
                    {
                        LinkTagFullName = value;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    LinkTagFullName = value;
                }
            }
            catch (Exception ex)
            {
                // Failures, including a parent that is not an ElementsViewModel in the duplicate
                // check, are logged and shown rather than passed to the command.
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }
            return null;
        }

        /// <summary>
        /// 删除关联变量命令执行
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object DeleteLinkTag(params object[] parameters)
        {
            // The LinkTagFullName setter marks the row modified only when a link was set, and the
            // explicit flag also covers clearing an already empty link.
            LinkTagFullName = null;
            IsModify = true;
            return null;
        }

        /// <summary>
        /// 判断变量是否存在
        /// </summary>
        /// <param name="TagPath"></param>
        /// <returns></returns>
        private bool JudgelLinkTagFullNameExit(string TagPath)
        {
            bool result = false;

            //判断数据源是否有该变量
            ElementsViewModel parent = Parent as ElementsViewModel;

            try
            {
                foreach (BaseViewModel CurrentBaseViewModel in parent.ChildViewModels)
                {
                    //每条数据源变量名不能重复
                    ElementViewModel CurrentTagViewModel = CurrentBaseViewModel as ElementViewModel;

                    // The row itself is skipped by comparing names, not references. With the
                    // sibling name uniqueness CheckNameValid applies, only this row carries its
                    // own name.
                    if (CurrentTagViewModel.LinkTagFullName == TagPath && CurrentTagViewModel.Name != this.Name)
                    {
                        result = true;
                        break;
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
        /// 改变数据类型
        /// </summary>
        /// <param name="type">类型</param>
        private void ChangeDataType(Type type)
        {
            // A row without a parent has no records to convert, which covers clones before they
            // are added.
            if (this.Parent == null)
            {
                return;
            }

            // This row's position among its siblings is the index of its value in every record.
            int index = (this.Parent as ElementsViewModel).ChildViewModels.IndexOf(this);

            RecordsViewModel records = (this.Parent.Parent as RecipeViewModel).RecordsViewModel;

            if (records == null || records.ChildViewModels.Count <= 0)
            {
                return;
            }

            foreach (RecordViewModel record in records.ChildViewModels)
            {
                // Records shorter than that position hold no value for this element and are left
                // as they are.
                if (record.Values.Count > index)
                {
                    try
                    {
                        // For example, changing to Int32 turns a stored "12" into 12, while "abc"
                        // fails and that value becomes null.
                        object obj = Convert.ChangeType(record.Values[index], type);
                        record.Values[index] = obj;
                    }
                    catch (Exception)
                    {
                        record.Values[index] = null;
                    }
                    // Raised once per converted record so that bindings on TmpProperty read the
                    // values again.
                    OnPropertyChanged("TmpProperty");
                }

            }
        }

        /// <summary>
        /// 克隆当前ViewModel
        /// </summary>
        public object Clone()
        {
            // A null element gives a new empty Element. Because the new row has no parent yet,
            // setting DataType here does not convert any record values.
            ElementViewModel newViewModel = new ElementViewModel(null);

            // Only the four model fields are copied, not record values or Parent.
            // ElementsViewModel.Add adds the clone and extends the records itself.
            newViewModel.Name = Name;
            newViewModel.DataType = DataType;
            newViewModel.LinkTagFullName = LinkTagFullName;
            newViewModel.Description = Description;

            return newViewModel;
        }

        #endregion

        #region 重载

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="element">模型</param>
        public ElementViewModel(Element element)
        {
            // A null element is replaced by a fresh Element, so Model is set even then.
            if (element == null)
            {
                element = new Element();
            }
            Model = element;
            // LoadModel runs before the commands exist, and nothing in it uses them.
            LoadModel();
            ChooseTagPathUICommand = new UICommand(new DelegateCommand(ChooseLinkTag));
            DeleteTagPathUICommand = new UICommand(new DelegateCommand(DeleteLinkTag));
        }

        /// <summary>
        /// 加载参数
        /// </summary>
        public override void LoadModel()
        {
            Element element = this.Model as Element;
            // The type table must be filled before DataType is set, because the setter looks up
            // the label there.
            UpdateDicDataType();

            this.Name = element.Name;
            this.DataType = element.DataType;
            this.LinkTagFullName = element.LinkTagFullName;
            this.Description = element.Description;
            // Setting the properties above marks the row modified, so the flag is reset afterwards
            // to make a freshly loaded row count as unedited.
            this.IsModify = false;
        }

        /// <summary>
        /// 更新数据类型
        /// </summary>
        private void UpdateDicDataType()
        {
            DicDataType.Clear();

            DicDataType.Add(typeof(bool), "Boolean");
            DicDataType.Add(typeof(long), "Long");
            DicDataType.Add(typeof(ulong), "ULong");
            DicDataType.Add(typeof(double), "Double");
            DicDataType.Add(typeof(string), "String");

            DicDataType.Add(typeof(sbyte), "SByte");
            DicDataType.Add(typeof(Byte), "Byte");
            DicDataType.Add(typeof(short), "Int16");
            DicDataType.Add(typeof(ushort), "Uint16");
            DicDataType.Add(typeof(int), "Int32");
            DicDataType.Add(typeof(uint), "Uint32");
            DicDataType.Add(typeof(float), "Float");
            DicDataType.Add(typeof(DateTime), "Datetime");
        }

        /// <summary>
        /// 保存当前允许修改UI做了修改的Tag模型
        /// </summary>
        public override void SaveModel()
        {
            // A row without a model gets a new Element so that saving still has a target.
            if (this.Model == null)
            {
                this.Model = new Element();
            }
            Element element = this.Model as Element;

            element.Name = this.Name;
            element.DataType = this.DataType;
            element.LinkTagFullName = this.LinkTagFullName;
            element.Description = this.Description;
            // Only the four row fields are written back; the record values belonging to this
            // element are not part of the Element and are not touched here.
            this.IsModify = false;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            ChooseTagPathUICommand = null;
            DeleteTagPathUICommand = null;
            // After Dispose the type table is null, so assigning DataType would fail in its label
            // lookup.
            DicDataType?.Clear();
            DicDataType = null;
        }

        public object[] GetValues()
        {
            try
            {
                ElementsViewModel elementsViewModel = this.Parent as ElementsViewModel;
                if (elementsViewModel == null)
                {
                    return null;
                }

                RecipeViewModel recipe = elementsViewModel.Parent as RecipeViewModel;
                if (recipe == null)
                {
                    return null;
                }

                List<object> values = new List<object>();

                // Collects one value per record at this element's position. If a record has too
                // few values, or the row is missing from the list (index -1), the lookup throws
                // and the method returns null instead of a partial array. For example, with
                // position 1 and records [a, b], [c, d] and [e], the third record throws and the
                // result is null.
                int nEleIndex = recipe.ElementsViewModel.ChildViewModels.IndexOf(this);
                foreach (RecordViewModel child in recipe.RecordsViewModel.ChildViewModels)
                {
                    values.Add(child.Values[nEleIndex]);
                }

                return values.ToArray();
            }
            catch (Exception ex)
            {
                Logger.WarnException(ex);
                return null;
            }
        }
        #endregion
    }
}
