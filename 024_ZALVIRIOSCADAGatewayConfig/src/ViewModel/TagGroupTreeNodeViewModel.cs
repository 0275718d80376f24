/*
 * Tree node for one TagGroup. Constructing it names the node after the group and builds the
 * group's tag grid, which creates a row for each tag and registers it with the owning
 * GatewayTagViewModel. The parameterless form gives an empty holder node.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.GatewayConfig.Properties;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.Runner;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class TagGroupTreeNodeViewModel : TreeNodeBaseViewModel
    {
        protected override bool IsModelMap { get; set; }

        public GatewayTagViewModel TagGroupViewModel { get; set; }

        public TagGroupTreeNodeViewModel()
        {
        }

        /// <summary>
        /// 带入参数构造函数
        /// </summary>
        /// <param name="tagGroupViewModel">所属变量视图模型</param>
        /// <param name="tagGroup">变量组</param>
        public TagGroupTreeNodeViewModel(GatewayTagViewModel tagGroupViewModel, TagGroup tagGroup)
        {
            ContextMenu.Clear();
            AllowReName = false;
            TagGroupViewModel = tagGroupViewModel;
            // A null group becomes an empty TagGroup so LoadModel always finds a model;
            // TagGroupViewModel is set before this point because the grid's rows keep it.
            if (tagGroup == null)
            {
                tagGroup = new TagGroup();
            }
            Model = tagGroup;
            LoadModel();
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            return null;
        }

        public override void LoadModel()
        {
            var model = Model as TagGroup;
            if (model == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            Name = model.Name;
            // Each call builds a new grid and registers its rows; names already in TagViewModels
            // keep their first row.
            DataCollection = (new GatewayTagViewModel.TagDataGridViewModel(TagGroupViewModel, model));
        }

        public override void SaveModel()
        {
        }
    }
}
