/*
 * A tree node view model for the read-only IO tree. One constructor wraps the DAQManager as the
 * top node. The other wraps a DeviceGroup and loads it at once, taking the group name and building
 * its data grid. SaveModel does nothing and CreateTreeNodeViewModel returns null, so nodes cannot
 * be created from here.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class GatewayIOGroupTreeNodeViewModel : TreeNodeBaseViewModel
    {
        protected override bool IsModelMap { get; set; }

        public DAQManager DAQManager { get; set; }
        public DeviceGroup DeviceGroup { get; set; }
        public GatewayIOViewModel DeviceIOTreeViewModel { get; set; }

        /// <summary>
        /// DeviceGroup stays null on this node, and LoadModel reads DeviceGroup.Name, so this node
        /// is not loaded.
        /// </summary>
        public GatewayIOGroupTreeNodeViewModel(DAQManager dAQManager)
        {
            DAQManager = dAQManager;
            Model = dAQManager;
        }

        public GatewayIOGroupTreeNodeViewModel(GatewayIOViewModel deviceIOTreeViewModel, DeviceGroup deviceGroup)
        {
            ContextMenu?.Clear();
            this.DeviceIOTreeViewModel = deviceIOTreeViewModel;
            DeviceGroup = deviceGroup;
            Model = DeviceGroup;
            AllowReName = false;
            LoadModel();
        }
        public override void LoadModel()
        {
            Name = DeviceGroup.Name;
            // Building the grid also registers its tag view models in the shared dictionary of
            // DeviceIOTreeViewModel.
            DataCollection = new GatewayIODataGridViewModel(DeviceIOTreeViewModel, DeviceGroup);
        }
        public override void SaveModel()
        {
        }

        /// <summary>
        /// 只读树，不新建节点
        /// </summary>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            return null;
        }
    }
}
