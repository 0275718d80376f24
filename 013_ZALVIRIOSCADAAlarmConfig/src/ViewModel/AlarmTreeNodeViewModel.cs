using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    /// <summary>
    /// Tree node of one alarm group, whose grid edits the group's items; the node built without
    /// a group is the invisible container of the tree.
    /// </summary>
    public class AlarmTreeNodeViewModel : TreeNodeBaseViewModel
    {
        private readonly TemplatesDataGridViewModel _templatesDataGridViewModel;

        protected override bool IsModelMap { get; set; } = true;

        public AlarmTreeNodeViewModel(TemplatesDataGridViewModel templatesDataGridViewModel)
        {
            _templatesDataGridViewModel = templatesDataGridViewModel;
        }

        public AlarmTreeNodeViewModel(TemplatesDataGridViewModel templatesDataGridViewModel, AlarmGroup alarmGroup)
            : this(templatesDataGridViewModel)
        {
            Model = alarmGroup;
            LoadModel();
        }

        public AlarmDatagridViewModel AlarmDatagridViewModel { get; private set; }

        public override void LoadModel()
        {
            if (Model is AlarmGroup alarmGroup)
            {
                Name = alarmGroup.Name;
                AlarmDatagridViewModel = new AlarmDatagridViewModel(alarmGroup.AlarmItems);
                DataCollection = AlarmDatagridViewModel;
            }
        }

        /// <summary>
        /// Writes the node name and the grid rows into the group; child groups are written by the
        /// caller.
        /// </summary>
        public override void SaveModel()
        {
            if (Model is AlarmGroup alarmGroup)
            {
                alarmGroup.Name = Name;
                AlarmDatagridViewModel?.SaveModel();
            }
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            return new AlarmTreeNodeViewModel(_templatesDataGridViewModel, new AlarmGroup());
        }
    }
}
