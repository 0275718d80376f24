/*
 * Holds one DataServer's data links as a tree under a single root node. Loading builds a child
 * node for every link and selects the first one. Saving rebuilds the server's link list from the
 * tree children in order, saving each node first, and then saves the server.
 */
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.Common.Object;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;
namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class DataLinkViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        private DataServer _server;

        public DataLinkTreeViewModel TreeViewModel { get; set; }

        public DataLinkTreeViewModel SelectedTreeNodeViewModel { get; set; }
        
        private bool _canDeleteOrModify;
        public bool CanDelete
        {
            get { return _canDeleteOrModify; }
            set
            {
                _canDeleteOrModify = value;
                OnPropertyChanged("CanDelete");
            }
        }

        public DataLinkViewModel(DataServer dataServer)
        {
            _server = dataServer;
            Model = dataServer;
            // With no server no tree is built. IsModify is cleared in both cases, so construction
            // does not count as an edit.
            if (_server != null)
            {
                LoadModel();
            }
            IsModify = false;
        }

        public override void LoadModel()
        {
            TreeViewModel = new DataLinkTreeViewModel(_server,this);
            foreach (var dataLink in _server.DataLinkGroup.DataLinks)
            {
                var datalinktreeViewModel = new DataLinkTreeViewModel(dataLink,this);
                TreeViewModel.AddChild(datalinktreeViewModel);
            }
            AddChild(TreeViewModel);
            // The first link, if any, is selected at start.
            if (TreeViewModel.ChildViewModels.Count > 0)
            {
                TreeViewModel.ChangeTreeViewSelectedItemToNewTreeNode(TreeViewModel.ChildViewModels[0] as DataLinkTreeViewModel, true);
            }
        }

        public override void SaveModel()
        {
            // The list is replaced as a whole, so links removed from the tree are dropped and the
            // tree order becomes the stored order.
            _server.DataLinkGroup.DataLinks.Clear();
            foreach (DataLinkTreeViewModel dataLinkTreeViewModel in TreeViewModel.ChildViewModels)
            {
                // Each node saves its name and editor data before its DataLink is added.
                dataLinkTreeViewModel.SaveModel();
                _server.DataLinkGroup.DataLinks.Add(dataLinkTreeViewModel.Model as DataLink);
            }
            _server.Save();
            IsModify = false;
        }
        public void Close()
        {

        }
    }
}
