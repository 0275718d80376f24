/*
 * Holds the form state for batch-adding tags: base name, data type, description, whether to follow
 * the selected row, and the inherited Amount. The constructor keeps the given tag list view model
 * and calls LoadModel. LoadModel prefills the fields from the list's selected row when it is a
 * named, non-system tag, falls back to defaults otherwise, and then clears IsModify. The Name,
 * DataType and Describe setters mark the form modified, but UseSelected does not. SaveModel only
 * clears IsModify.
 */
namespace ZALVIRIO.SCADA.TagConfig.ViewModel
{
    using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
    using ZALVIRIO.SCADA.UICommon.ViewModel;
    using System;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using DataTypeWithoutBCD = ZALVIRIO.SCADA.IOConfig.ViewModel.DataTypeWithoutBCD;

    public class TagBatchAddViewModel : BaseBatchAddViewModel
    {
        /// <summary>
        /// 变量组件ViewModel
        /// </summary>
        private TagDataGridViewModel _tagListViewModel;

        private string _name;
        private DataTypeWithoutBCD _dataType;

        private string _describe;

        private bool _useSelected;

        /// <summary>
        /// 是否建立UI与ModelMap映射关系
        /// </summary>
        protected override bool IsModelMap { get; set; }

        /// <summary>
        /// Validator instance kept for reuse by the Name setter on every change.
        /// </summary>
        private IsNameAttribute isName = new IsNameAttribute();

        /// <summary>
        /// 构造函数
        /// </summary>
        public TagBatchAddViewModel(TagDataGridViewModel tagListViewModel)
        {
            // With a null list the field stays null, so LoadModel returns at once and every
            // property keeps its default value, Amount included.
            if (tagListViewModel != null)
            {
                this._tagListViewModel = tagListViewModel;
            }
            this.LoadModel();
        }

        /// <summary>
        /// 变量名
        /// </summary>
        [DisplayName("变量名"), Required, IsName]
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if (this._name != value)
                {
                    // Invalid names are dropped silently: the previous value stays and no change
                    // notification is raised.
                    if (!this.isName.IsValid(value))
                    {
                        return;
                    }
                    this._name = value;
                    this.IsModify = true;
                    this.OnPropertyChanged(() => this.Name);
                }
            }
        }

        /// <summary>
        /// 变量类型
        /// </summary>
        [DisplayName("变量类型"), Required]
        public DataTypeWithoutBCD DataType
        {
            get
            {
                return this._dataType;
            }
            set
            {
                if (this._dataType != value)
                {
                    this._dataType = value;
                    this.IsModify = true;
                    this.OnPropertyChanged(() => this.DataType);
                }
            }
        }

        /// <summary>
        /// 变量描述
        /// </summary>
        [DisplayName("变量描述")]
        public string Describe
        {
            get
            {
                return this._describe;
            }
            set
            {
                if (this._describe != value)
                {
                    this._describe = value;
                    this.IsModify = true;
                    this.OnPropertyChanged(() => this.Describe);
                }
            }
        }

        /// <summary>
        /// 是否参考选中项
        /// </summary>
        [DisplayName("是否参考选中项")]
        public bool UseSelected
        {
            get
            {
                return this._useSelected;
            }
            set
            {
                if (this._useSelected != value)
                {
                    this._useSelected = value;
                    this.OnPropertyChanged(() => this.UseSelected);
                }
            }
        }

        /// <summary>
        /// 加载Model
        /// </summary>
        public override void LoadModel()
        {
            if (this._tagListViewModel == null)
            {
                return;
            }
            // All three conditions must hold to copy from the selection. A missing row, an empty
            // name or a system tag all fall through to the defaults.
            if (this._tagListViewModel.SelectedRow is TagViewModel tagViewModel && !string.IsNullOrEmpty(tagViewModel.Name) && !tagViewModel.IsSysTag)
            {
                // The selected tag's name goes through GetIOTagFrontName rather than being used
                // directly. The result must still pass the Name validator, or Name keeps its
                // previous value.
                this.Name = this._tagListViewModel.GetIOTagFrontName(tagViewModel.Name);
                this.DataType = (DataTypeWithoutBCD)tagViewModel.DataType;
                this.Describe = tagViewModel.Description;
                this.UseSelected = true;
            }
            else
            {
                // Default branch: name "Tag" and type Long. Describe and UseSelected are left
                // unchanged here.
                this.Name = "Tag";
                this.DataType = DataTypeWithoutBCD.Long;
            }
            // Amount is 10 in both branches. IsModify is reset last because the setters above set
            // it to true, so a freshly loaded form counts as unmodified.
            this.Amount = 10;
            this.IsModify = false;
        }

        /// <summary>
        /// 保存Model
        /// </summary>
        public override void SaveModel()
        {
            try
            {
                // Saving only clears the modified flag; this method creates no tags.
                this.IsModify = false;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
