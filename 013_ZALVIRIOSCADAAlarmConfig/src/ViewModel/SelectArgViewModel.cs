/*
 * Shows one ColumnDataFormatter as a row of the sub-variable picker grid. The constructor sets
 * Parent and Model and then calls LoadModel, which copies the name, data type, description and
 * check state into the row. Edits stay on the row until SaveModel, which writes back only IsCheck;
 * the name, type and description are shown but not saved. FullName is read from the model on every
 * access rather than copied.
 */
using ZALVIRIO.SCADA.HDA.ExtensionData;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    /// <summary>
    /// One variable row of the sub-variable picker; ticking it writes its check state back to
    /// the column entry on save.
    /// </summary>
    public class SelectArgViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// Backing field of IsCheck; the setter compares before assigning so PropertyChanged fires
        /// only on a real change.
        /// </summary>
        private bool _isCheck;

        protected override bool IsModelMap { get; set; }

        public SelectArgViewModel(SelectTagChildrenViewModel parent, ColumnDataFormatter model)
        {
            Parent = parent;
            Model = model;
            // Model must be set before LoadModel, because LoadModel casts it to
            // ColumnDataFormatter and reads every field from it.
            LoadModel();
        }

        [CustomDatagridCol(ColumnType.CheckBox, "选取", "IsCheck")]
        public bool IsCheck
        {
            get => _isCheck;
            set
            {
                if (_isCheck != value)
                {
                    _isCheck = value;
                    OnPropertyChanged("IsCheck");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBlock, "名称", "Name")]
        public override string Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        /// <summary>
        /// The variable's full name.
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBlock, "全路径", "FullName", MinWidth = 200)]
        public override string FullName => (Model as ColumnDataFormatter)?.FullName;

        [CustomDatagridCol(ColumnType.TextBlock, "类型", "DataType")]
        public string DataType { get; set; }

        [CustomDatagridCol(ColumnType.TextBlock, "描述", "Description")]
        public string Description { get; set; }

        public override void LoadModel()
        {
            var model = Model as ColumnDataFormatter;
            Name = model.Name;
            DataType = model.DataType;
            // A null description is shown as an empty string.
            Description = model.Description ?? string.Empty;
            // The field starts false, so a model with IsCheck false raises no PropertyChanged
            // here, while a model with IsCheck true raises it once.
            IsCheck = model.IsCheck;
        }

        public override void SaveModel()
        {
            (Model as ColumnDataFormatter).IsCheck = IsCheck;
        }
    }
}
