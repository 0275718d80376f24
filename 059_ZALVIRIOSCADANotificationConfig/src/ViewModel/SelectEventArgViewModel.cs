/*
 * One checkable row in the event-argument picker, showing a referenced object's name, full path,
 * runtime type and description. Its check state is mirrored into the parent picker's
 * SelectedFullPaths list, which is what the parent saves. Checking or unchecking a row therefore
 * adds or removes its full path there.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class SelectEventArgViewModel : BaseCustomDataGridRow
    {
        private bool _isCheck;
        protected override bool IsModelMap { get; set; }

        private SelectEventArgsViewModel _selectEventArgsViewModel { get; set; }

        [CustomDatagridCol(ColumnType.CheckBox, "选取", nameof(IsCheck))]
        public bool IsCheck
        {
            get => _isCheck;
            set
            {
                // Only a real change touches the shared list: checking skips a path already
                // present, unchecking removes its first occurrence. FullPathName must be set
                // before IsCheck, as the parent's object initializer does, or a null path would be
                // recorded.
                if (_isCheck != value)
                {
                    _isCheck = value;
                    if (value && !_selectEventArgsViewModel.SelectedFullPaths.Contains(FullPathName))
                    {
                        _selectEventArgsViewModel.SelectedFullPaths.Add(FullPathName);
                    }
                    else if (!value)
                    {
                        _selectEventArgsViewModel.SelectedFullPaths.Remove(FullPathName);
                    }

                    OnPropertyChanged(nameof(IsCheck));
                }
            }
        }

        [CustomDatagridCol(ColumnType.Normal, "名称", nameof(Name))]
        public override string Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        private string _FullPathName;
        [CustomDatagridCol(ColumnType.Normal, "全路径", nameof(FullPathName), MinWidth = 200)]
        public string FullPathName
        {
            get => _FullPathName;
            set
            {
                if (_FullPathName != value)
                {
                    _FullPathName = value;
                    OnPropertyChanged(nameof(FullPathName));
                }
            }
        }

        private string _Type;
        [CustomDatagridCol(ColumnType.Normal, "类型", nameof(Type))]
        public string Type
        {
            get => _Type;
            set
            {
                if (_Type != value)
                {
                    _Type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        private string _description;
        [CustomDatagridCol(ColumnType.Normal, "描述", nameof(Description))]
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// Type shows the model's runtime class name, e.g. a RecordNotificationItem model shows
        /// "RecordNotificationItem". The parent must be non-null before IsCheck is set, because the
        /// setter writes into its list.
        /// </summary>
        public SelectEventArgViewModel(SelectEventArgsViewModel parent, BaseObject model)
        {
            _selectEventArgsViewModel = parent;
            Model = model;
            Type = model.GetType().Name;
        }
    }
}
