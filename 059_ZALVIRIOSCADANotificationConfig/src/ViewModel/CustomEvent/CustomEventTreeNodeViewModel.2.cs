using ZALVIRIO.SCADA.CustomEvent;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Toast;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel.CustomEvent
{
    public class CustomEventTreeNodeViewModel : TreeNodeBaseViewModel
    {

        protected override bool IsModelMap { get; set; } = true;

        public CustomEventServer EventServer { get; set; }

        public EventServerViewModel EventServerViewModel { get; set; }
        public CustomEventTreeNodeViewModel(CustomEventServer eventServer)
        {
            EventServer = eventServer;
            Model = eventServer;
        }

        public CustomEventTreeNodeViewModel(EventServerViewModel eventServerViewModel, CustomEventGroup group)
        {
            // Only group nodes get the custom event icon; the server constructor sets no icon.
            if (group != null)
                TreeItemIcon = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/CustomEvent.svg";

            Model = group;
            EventServerViewModel = eventServerViewModel;
            LoadModel();
            AllowMove = false;
        }
        public CustomEventItemsViewModel EventItems { get; set; }
        /// <summary>
        /// Server nodes carry no group, so nothing is loaded for them here.
        /// </summary>
        public override void LoadModel()
        {
            CustomEventGroup group = Model as CustomEventGroup;
            if (group != null)
            {
                this.Name = group.Name;
                // Items and grid data are rebuilt from the group on every load, replacing the
                // earlier EventItems.
                EventItems = new CustomEventItemsViewModel(group.Items, this);
                DataCollection = EventItems;
            }
        }

        public override void SaveModel()
        {
            // Only the grid rows are written back; the node name is not saved to the group.
            DataCollection.SaveModel();
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            TreeNodeViewModel treeNode = null;
            try
            {
                // The new child is a plain TreeNodeViewModel over an empty EventGroup that shares
                // this node's EventServerViewModel.
                treeNode = new TreeNodeViewModel(this.EventServerViewModel, new EventGroup());


            }
            catch (Exception)
            {
                throw;
            }
            return treeNode;
        }

        internal void SelectRowChanged(BaseViewModel baseViewModel)
        {
            // Nothing is forwarded when the node was built without an EventServerViewModel.
            EventServerViewModel?.SelectRowChanged(baseViewModel);
        }
    }
}
