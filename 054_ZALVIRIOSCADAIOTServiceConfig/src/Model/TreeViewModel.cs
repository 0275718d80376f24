using System.Collections.ObjectModel;

namespace ZALVIRIO.SCADA.IOTServiceConfig.Model
{
    public class TreeViewModel
    {
        public ObservableCollection<TreeNode> RootNodes { get; set; } = new ObservableCollection<TreeNode>();
        public TreeViewModel()
        {

        }
    }

    public class TreeNode
    {
        public string Header { get; set; }
        public string FullName { get; set; }
        /// <summary>
        /// Defaults to DevGroup, which the image attached property maps to the group icon.
        /// </summary>
        public string SvgType { get; set; } = "DevGroup";
        /// <summary>
        /// Starts null unless assigned, unlike RootNodes, which is created up front.
        /// </summary>
        public ObservableCollection<TreeNode> Children { get; set; }
    }
}
