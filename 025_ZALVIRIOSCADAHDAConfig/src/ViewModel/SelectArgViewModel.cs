/*
 * One checkable grid row wrapping a ColumnDataFormatter and tied to the SelectArgsViewModel that
 * owns it. Toggling IsCheck keeps the parent's SelectedFullPaths list in step, adding the row's
 * full path when checked and removing it when unchecked. LoadModel copies name, path, type and the
 * two flags from the model; SaveModel writes back only IsCheck and IsIndex, so the other columns
 * act as display values.
 */
using ZALVIRIO.SCADA.HDA.ExtensionData;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class SelectArgViewModel : BaseCustomDataGridRow
    {
        private bool _isCheck;
        private string _FullPathName;
        private string _Type;
        private bool _IsIndex;
        private string _description;
        protected override bool IsModelMap { get; set; }
        /// <summary>
        /// Parent whose SelectedFullPaths list the IsCheck setter updates; it must be set before
        /// any IsCheck change.
        /// </summary>
        private SelectArgsViewModel _selectEventArgsViewModel { get; set; }

        [CustomDatagridColAttribute(ColumnType.CheckBox, "选取", "IsCheck")]
        public bool IsCheck
        {
            get
            {
                return _isCheck;
            }

            set
            {
                if (_isCheck != value)
                {
                    _isCheck = value;
                    if (value)
                    {
                        // The Contains check keeps each path at most once in the shared list even
                        // if another row with the same path already added it.
                        if (!_selectEventArgsViewModel.SelectedFullPaths.Contains(FullPathName))
                        {
                            _selectEventArgsViewModel.SelectedFullPaths.Add(FullPathName);
                        }
                    }
                    else
                    {
                        // List.Remove drops only the first match and does nothing if the path is
                        // absent.
                        _selectEventArgsViewModel.SelectedFullPaths.Remove(FullPathName);
                    }
                    OnPropertyChanged("IsCheck");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "名称", "Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                base.Name = value;
            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "全路径", "FullPathName", MinWidth = 200)]
        public string FullPathName
        {
            get
            {
                return _FullPathName;
            }

            set
            {
                if (_FullPathName != value)
                {
                    _FullPathName = value;
                    OnPropertyChanged("FullPathName");
                }
            }
        }
        [CustomDatagridCol(ColumnType.TextBox, "类型", "DataType")]
        public string DataType
        {
            get
            {
                return _Type;
            }

            set
            {
                if (_Type != value)
                {
                    _Type = value;
                    OnPropertyChanged("DataType");
                }
            }
        }



        [CustomDatagridColAttribute(ColumnType.CheckBox, "是否作为索引", "IsIndex")]
        public bool IsIndex
        {
            get
            {
                return _IsIndex;
            }

            set
            {
                if (_IsIndex != value)
                {
                    _IsIndex = value;
                    OnPropertyChanged("IsIndex");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "描述", "Description")]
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
                }
            }
        }
        /// <summary>
        /// The parent is stored before LoadModel runs because LoadModel sets IsCheck, whose setter
        /// writes into the parent's list.
        /// </summary>
        public SelectArgViewModel(SelectArgsViewModel parent, ColumnDataFormatter model)
        {
            _selectEventArgsViewModel = parent;
            base.Model = model;
            LoadModel();
        }

        /// <summary>
        /// 加载存储库
        /// </summary>
        public override void LoadModel()
        {
            ColumnDataFormatter model = Model as ColumnDataFormatter;
            Name = model.Name;
            // FullPathName is assigned before IsCheck so the path added to the parent's list is
            // this row's path rather than null.
            FullPathName = model.FullName;
            DataType = model.DataType;
            // Starting from false, a model with IsCheck true goes through the setter and adds
            // FullName to the parent list; a false model changes nothing.
            IsCheck = model.IsCheck;
            IsIndex = model.IsIndex;
        }

        /// <summary>
        /// 保存存储库
        /// </summary>
        public override void SaveModel()
        {
            ColumnDataFormatter model = Model as ColumnDataFormatter;
            // Only the two checkbox columns are written back; edits to the text columns never
            // reach the model.
            model.IsCheck = IsCheck;
            model.IsIndex = IsIndex;
        }
    }
}
