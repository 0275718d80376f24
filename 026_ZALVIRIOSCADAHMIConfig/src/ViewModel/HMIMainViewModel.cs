/*
 * Root view model of the HMI configuration. It holds one tree group built from the HMIServer and
 * one LayoutViewModel. It also keeps the set of page nodes opened in the editor, and SaveModel
 * writes those pages and the server together.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.HMI;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.HMIConfig.ViewModel
{
    public class HMIMainViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        private HMIServer _hmiServer;
        public HashSet<HMITreeNodeViewModel> HMITreeNodeViewModels;

        private bool _isModified;

        /// <summary>
        /// Assigning this property has no effect; the stored value changes only through SetModify,
        /// which writes _isModified directly.
        /// </summary>
        public override bool IsModify
        {
            get => _isModified;
            set
            {

            }
        }
        public LayoutViewModel LayoutViewModel { get; set; }

        public HMIMainViewModel(HMIServer hmiServer)
        {
            HMITreeNodeViewModels = new HashSet<HMITreeNodeViewModel>();
            Model = _hmiServer = hmiServer;
            LoadModel();
        }
        public void SetModify(bool value)
        {
            _isModified = value;
            IsModify = value;
            OnPropertyChanged("IsModify");
        }
        public override void LoadModel()
        {
            if (_hmiServer == null)
                return;
            var groupNode1 = new HMITreeNodeGroupViewModel(_hmiServer, this);
            this.AddChild(groupNode1);
            // The layout is built after the tree group, so it comes second among the children.
            LayoutViewModel = new LayoutViewModel(_hmiServer.HMIConfig, _hmiServer);
            LayoutViewModel.LoadModel();
            this.AddChild(LayoutViewModel);
            IsModify = false;
        }

        /// <summary>
        /// Only pages with in-memory SvgContent are written; Save(null) falls back to that content.
        /// The set is then cleared, so a page has to be selected again before it is tracked.
        /// </summary>
        public override void SaveModel()
        {
            foreach (var item in HMITreeNodeViewModels)
            {
                if (item.SvgContent != null)
                    item.Save(null);
            }
            HMITreeNodeViewModels.Clear();
            this.LayoutViewModel.SaveModel();
            _hmiServer.Save();
            SetModify(false);
        }
    }

    public class ProjectInfo
    {
        public string name { get; set; }

        public string userName { get; set; }

        public string description { get; set; }
    }
}
