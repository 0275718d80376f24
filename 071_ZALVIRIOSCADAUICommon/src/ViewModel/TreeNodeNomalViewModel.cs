/*
 * Concrete tree node with no-op load and save; CreateTreeNodeViewModel returns a new instance of
 * this same type, so the nodes it creates are again of this kind.
 */
using ZALVIRIO.SCADA.UICommon.Interfaces;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    public class TreeNodeNomalViewModel : TreeNodeBaseViewModel
    {
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            return new TreeNodeNomalViewModel();
        }

        /// <summary>
        /// 默认实现
        /// </summary>
        public override void LoadModel()
        {
        }

        /// <summary>
        /// 默认实现
        /// </summary>
        public override void SaveModel()
        {
        }
    }
}
