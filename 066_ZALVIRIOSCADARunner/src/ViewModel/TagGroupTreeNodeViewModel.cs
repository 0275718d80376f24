/*
 * Tree node for the tag service view: the root node wraps a TagServer, and each child wraps a
 * TagGroup whose tags are shown in a TagDataGridViewModel. It derives from the UICommon
 * TreeNodeBaseViewModel, not from the Runner class of the same name.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    public class TagGroupTreeNodeViewModel : ZALVIRIO.SCADA.UICommon.ViewModel.TreeNodeBaseViewModel
    {
        protected override bool IsModelMap { get; set; }

        /// <summary>
        /// 创建Tag服务项的根节点
        /// </summary>
        /// <param name="tagServer"></param>
        public TagGroupTreeNodeViewModel(TagServer tagServer)
        {
            // The root only stores the server; LoadModel is not called, so no grid is built for
            // it.
            Model = tagServer;
        }
        /// <summary>
        /// 创建TagGroup服务项的子节点
        /// </summary>
        /// <param name="tagGroup"></param>
        public TagGroupTreeNodeViewModel(TagGroup tagGroup)
        {
            ContextMenu.Clear();
            Model = tagGroup;      
            LoadModel();
        }

        public override ZALVIRIO.SCADA.UICommon.ViewModel.TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            // New nodes start from an empty TagGroup, so their grid has no rows.
            return new TagGroupTreeNodeViewModel(new TagGroup());
        }

        public override void LoadModel()
        {
            TagGroup tagGroup = Model as TagGroup;
            if (tagGroup == null)
            {
                Logger.Trace("Model is Null");//在右键服务列表界面中的操作会执行该操作
                return;
            }
            Name = tagGroup.Name; //节点更新。系统组的Name值为空
            // A new grid is built on every load, replacing the previous one.
            DataCollection = new TagDataGridViewModel(this, tagGroup);//数据更新
        }

        public override void SaveModel()
        {

        }
    }
}
