using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Runner.View;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    /// <summary>
    /// 运行时变量视图：左侧变量组树，右侧所选组的变量表
    /// </summary>
    public class TagTreeDataGridViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        protected override bool IsModelMap { get; set; }

        public TagTreeDataGridView View { get; }

        public TagServer TagServer { get; set; }

        public TagGroupTreeNodeViewModel CustomTreeViewModel { get; set; }

        public TagTreeDataGridViewModel(TagTreeDataGridView view, TagServer tagServer)
        {
            View = view;
            TagServer = tagServer;
            Model = tagServer;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (TagServer.RootTagGroup == null)
            {
                Logger.Warn("RootTagGroup is Null");
                return;
            }
            CustomTreeViewModel = new TagGroupTreeNodeViewModel(TagServer);
            var rootTagGroupNode = new TagGroupTreeNodeViewModel(TagServer.RootTagGroup);
            RecursionCreateTree(rootTagGroupNode, TagServer.RootTagGroup.TagGroups);
            CustomTreeViewModel.AddChild(rootTagGroupNode);
            CustomTreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(rootTagGroupNode, true);
            AddChild(CustomTreeViewModel);
        }

        /// <summary>
        /// 运行时不保存变量配置
        /// </summary>
        public override void SaveModel()
        {
        }

        private void RecursionCreateTree(TagGroupTreeNodeViewModel parentTreeNode, ObjectCollection<TagGroup, TagGroup> childTagGroups)
        {
            foreach (var tagGroup in childTagGroups)
            {
                var treeNode = new TagGroupTreeNodeViewModel(tagGroup);
                parentTreeNode.AddChild(treeNode);
                RecursionCreateTree(treeNode, tagGroup.TagGroups);
            }
        }
    }
}
