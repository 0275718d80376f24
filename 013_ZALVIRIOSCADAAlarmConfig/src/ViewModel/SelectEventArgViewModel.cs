/*
 * One checkable row of the alarm filter grid; its columns are declared through CustomDatagridCol
 * attributes. The IsCheck setter keeps the owning AlarmEventFilterViewModel's SelectedFullPaths
 * list in step with the check box, using FullPathName as the key.
 */
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    public class SelectEventArgViewModel : BaseCustomDataGridRow
    {
        private bool _isCheck;
        private string _FullPathName;
        private string _Type;
        private string _description;

        protected override bool IsModelMap { get; set; }

        /// <summary>
        /// The owning filter view model, whose SelectedFullPaths list this row edits.
        /// </summary>
        private AlarmEventFilterViewModel _selectEventArgsViewModel { get; set; }

        [CustomDatagridCol(ColumnType.CheckBox, "选取", "IsCheck")]
        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                if (_isCheck != value)
                {
                    _isCheck = value;
                    // Checking adds the current FullPathName only if it is absent; unchecking
                    // removes its first occurrence. The path is read at this moment, so
                    // FullPathName must be set before IsCheck, as HandleModel does.
                    if (value && !_selectEventArgsViewModel.SelectedFullPaths.Contains(FullPathName))
                    {
                        _selectEventArgsViewModel.SelectedFullPaths.Add(FullPathName);
                    }
                    else if (!value)
                    {
                        _selectEventArgsViewModel.SelectedFullPaths.Remove(FullPathName);
                    }
                    OnPropertyChanged("IsCheck");
                }
            }
        }

        [CustomDatagridCol(ColumnType.Text, "名称", "Name")]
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

        [CustomDatagridCol(ColumnType.Text, "全路径", "FullPathName", MinWidth = 200)]
        public string FullPathName
        {
            get { return _FullPathName; }
            set
            {
                if (_FullPathName != value)
                {
                    _FullPathName = value;
                    OnPropertyChanged("FullPathName");
                }
            }
        }

        [CustomDatagridCol(ColumnType.Text, "类型", "Type")]
        public string Type
        {
            get { return _Type; }
            set
            {
                if (_Type != value)
                {
                    _Type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        [CustomDatagridCol(ColumnType.Text, "描述", "Description")]
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public SelectEventArgViewModel(AlarmEventFilterViewModel parent, BaseObject model)
        {
            _selectEventArgsViewModel = parent;
            Model = model;
            // The Type column shows the model's runtime class name, such as AlarmItem, so model
            // must be non-null here.
            Type = model.GetType().Name;
        }
    }
}
