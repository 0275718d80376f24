using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.TagConfig.ViewModel
{
    /// <summary>
    /// 变量组的树节点，其表格编辑本组的变量；以TagServer构造的是树的不可见容器
    /// </summary>
    public class TagTreeNodeViewModel : TreeNodeBaseViewModel
    {
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// No Model is set here, so LoadModel and SaveModel do nothing for this node.
        /// </summary>
        public TagTreeNodeViewModel(TagServer tagServer)
        {
        }

        public TagTreeNodeViewModel(TagGroup tagGroup)
        {
            Model = tagGroup;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (Model is TagGroup tagGroup)
            {
                Name = tagGroup.Name;
                // A new grid is built on every load, so unsaved grid edits are replaced.
                DataCollection = new TagDataGridViewModel(this, tagGroup);
            }
        }

        /// <summary>
        /// 写回组名与本组变量；子组由调用方写回
        /// </summary>
        public override void SaveModel()
        {
            if (Model is TagGroup tagGroup)
            {
                tagGroup.Name = Name;
                // The grid rewrites the group's Tags from its rows.
                DataCollection?.SaveModel();
            }
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            // A new node wraps an empty group and gets an empty grid.
            return new TagTreeNodeViewModel(new TagGroup());
        }
    }
}
