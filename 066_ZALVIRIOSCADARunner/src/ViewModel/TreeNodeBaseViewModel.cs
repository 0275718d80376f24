/*
 * Node of the IO device tree holding a name, icon, expansion, selection, parent and children, all
 * raising change notifications for binding. A name is accepted only if it is non-blank, contains
 * no '.' or '。' and is not used by a sibling, since '.' separates the path segments that
 * GetFullPathNameToRoot joins and IoTree searches. Expanding or collapsing a group node swaps its
 * folder icon, while a node showing the device icon keeps it. The tooltip looks up the matching
 * device in the server host's project objects by rewriting GroupName into an "IO." key.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    public class TreeNodeBaseViewModel : NotifyPropertyChanged  
    {
        /// <summary>
        /// Relative image paths; LogoPath starts as the folded-group image, and IoTree sets the
        /// device image on device leaves.
        /// </summary>
        private const string _devLogo = "Images/Dev.png";
        private const string _devGroupLogo = "Images/DevGroup.png";
        private const string _devGroupFlod = "Images/GroupFloding.png";
        private string _logoPath = "Images/GroupFloding.png";
        private string _nodeToolTip;
        private string _nodeName ;
        private bool _isExpanded ;
        private bool _isSelected ;
        private TreeNodeBaseViewModel _parentNode;  
        private ObservableCollection<TreeNodeBaseViewModel> _childNodes;
        private Visibility _treeViewItemTextBoxVisibility = Visibility.Collapsed;
        private Visibility _treeViewItemTextBlockVisibility;

        #region 属性


        public string Name
        {
            get { return _nodeName; }
            set
            {
                if (_nodeName != value)
                {
                    // An invalid name is dropped without error and the old name stays.
                    if (JudgeIfInputNodeNameIsLegal(value) == false) return;
                    // AfterModifyNodeName runs only on a rename, not when the first name is set.
                    // It runs before the new name is stored, so overrides still see the old value
                    // in Name.
                    if (string.IsNullOrEmpty(_nodeName) == false)
                    {
                        AfterModifyNodeName(_nodeName, value);
                    }

                    _nodeName = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string DevLogo
        {
            get { return _devLogo; }
        }

        public string DevGroupLogo
        {
            get { return _devGroupLogo; }
        }

        public string DevGroupFlod
        {
            get { return _devGroupFlod; }
        }


        //根据选择（设备、目录）确定具体显示的图标的路径
        public string LogoPath
        {
            get { return _logoPath; }
            set
            {
                if (_logoPath != value)
                {
                    _logoPath = value;
                    OnPropertyChanged("LogoPath");
                }
            }
        }

        public bool IsExpanded //确定是否开启，如果打开显示该节点下的所有孩子，并且刷新
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;

                    // Comparing LogoPath with DevLogo is how a device node is told apart; its icon
                    // never changes on expand or collapse.
                    if (LogoPath != DevLogo) //如果是设备 图标不变
                    {
                        if (value)  //打开
                        {
                            LogoPath = DevGroupLogo;
                        }
                        else   //关闭
                        {
                            LogoPath = DevGroupFlod;
                        }
                    }

                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public bool IsSelected //确定是否被选中 成功选中则在listview中显示该节点下的所有详情
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public string NodeToolTip //工具框的提示
        {
            get
            {
                // A found tooltip is cached; when no device info is found the name is returned
                // uncached, so the lookup is tried again on the next read.
                if (_nodeToolTip != null) return _nodeToolTip;

                _nodeToolTip = GetFormatDeviceInfo();
                if (_nodeToolTip == null) return Name;
                return _nodeToolTip;
            }           
        }

        /// <summary>
        /// 父节点
        /// </summary>
        public TreeNodeBaseViewModel ParentNode
        {
            get { return _parentNode; }
            set
            {
                if (_parentNode != value)
                {
                    _parentNode = value;
                    OnPropertyChanged("ParentNode");
                }
            }
        }

        public string GroupName { get; set; }

        public ObservableCollection<TreeNodeBaseViewModel> ChildViewModels
        {
            // Also created on demand, so the getter never returns null.
            get { return _childNodes ?? (_childNodes = new ObservableCollection<TreeNodeBaseViewModel>());}
            set
            {
                if (_childNodes != value)
                {
                    _childNodes = value;
                    OnPropertyChanged("ChildViewModels");
                }
            }
        }

        public Visibility TreeViewItemTextBoxVisibility
        {
            get { return _treeViewItemTextBoxVisibility; }
            set
            {
                if (_treeViewItemTextBoxVisibility != value)
                {
                    _treeViewItemTextBoxVisibility = value;
                    OnPropertyChanged("TreeViewItemTextBoxVisibility");
                }
            }
        }

        public Visibility TreeViewItemTextBlockVisibility
        {
            get { return _treeViewItemTextBlockVisibility; }
            set
            {
                if (_treeViewItemTextBlockVisibility != value)
                {
                    _treeViewItemTextBlockVisibility = value;
                    OnPropertyChanged("TreeViewItemTextBlockVisibility");
                }
            }
        }

        #endregion


        #region 方法     
        public TreeNodeBaseViewModel()
        {
            ChildViewModels = new ObservableCollection<TreeNodeBaseViewModel>();
        }

        private string GetFormatDeviceInfo()
        {
            // Both Name and GroupName must be non-blank before the project objects are searched.
            if (string.IsNullOrWhiteSpace(Name) == false &&
                 string.IsNullOrWhiteSpace(GroupName) == false)
            {
                var objs = ServerHostManager.GetServerHost()?.Project?.Objects;
                if (objs == null) return null;
                var groupName = GroupName;
                // GroupName starts with the four-character root label and a dot, so Substring(5)
                // keeps the rest: "设备集合.Line1.Pump" gives "IO.Line1.Pump", while a name without a
                // dot maps to "IO".
                groupName = groupName.IndexOf('.') >= 0 ? "IO." + groupName.Substring(5) : "IO";
                // Only an object stored under that key that is a BaseDevice yields text; anything
                // else makes the tooltip fall back to Name.
                if (objs.TryGetValue(groupName, out IBaseObject obj) &&
                    obj is BaseDevice device)
                {
                    return GetFormatDeviceInfo(device);
                }
            }
            return null;
        }

        private string GetFormatDeviceInfo(BaseDevice device)
        {
            // Builds two lines, type and model, plus a third for the description when it is not
            // blank.
            if (device == null) return string.Empty;
            StringBuilder sb = new StringBuilder();
            sb.Append("类型: ");
            sb.Append(device.DeviceType);
            sb.AppendLine();
            sb.Append("型号: ");
            sb.Append(device.DeviceModels);
            if (!string.IsNullOrWhiteSpace(device.Description))
            {
                sb.AppendLine();
                sb.Append("描述: ");
                sb.Append(device.Description);
            }
            return sb.ToString();
        }


        /// <summary>
        /// Empty hook for subclasses, called from the Name setter with the old and new name.
        /// </summary>
        public virtual void AfterModifyNodeName(string oldNodeName, string newNodeName)
        {

        }

        /// <summary>
        /// 判断节点名是否合法 
        /// </summary>
        /// <param name="inputNodeName"></param>
        /// <returns></returns>
        public virtual bool JudgeIfInputNodeNameIsLegal(string inputNodeName)
        {
            bool result = true;
            try
            {
                // Any failed check makes the result false.
                if (string.IsNullOrEmpty(inputNodeName) || string.IsNullOrWhiteSpace(inputNodeName))
                {
                    result = false;
                }
                // Both the ASCII dot and the full-width '。' are refused, since a dot would split
                // the name into two path segments.
                if (inputNodeName.Contains(".") || inputNodeName.Contains("。"))
                {
                    result = false;
                }

                if (JudgeIfInputNodeNameIsExist(inputNodeName) == true)
                {
                    result = false;
                }

            }
            catch (Exception)
            {

                throw;
            }

            return result;
        }

        /// <summary>
        /// 判断节点名是否已经存在
        /// </summary>
        /// <param name="inputNodeName"></param>
        /// <returns></returns>
        public virtual bool JudgeIfInputNodeNameIsExist(string inputNodeName)
        {
            bool result = false;
            try
            {
                // Without a parent there are no siblings, so any name counts as new; this is the
                // case for nodes named before AddChildNode attaches them.
                if (ParentNode?.ChildViewModels?.Count > 0)
                {
                    foreach (var node in ParentNode?.ChildViewModels)
                    {
                        if (node.Name == inputNodeName)
                        {
                            result = true;
                            break;
                        }
                    }
                }

            }
            catch (Exception)
            {

                throw;
            }

            return result;
        }


        /// <summary>
        /// 添加孩子节点
        /// </summary>
        /// <param name="treeNodeModel"></param>
        public virtual void AddChildNode(object treeNodeModel)
        {
            try
            {
                if (treeNodeModel == null) return;
                // A model that isn't a TreeNodeBaseViewModel makes this cast throw
                // InvalidCastException, which is rethrown.
                var addedTreeNode = (TreeNodeBaseViewModel)treeNodeModel;
                // The parent link is set before the node joins ChildViewModels, so its path is
                // complete for anything reacting to the collection change.
                addedTreeNode.ParentNode = this;                       
              
                ChildViewModels.Add(addedTreeNode);
            }
            catch (Exception)
            {

                throw;
            }
        }

        public virtual string GetFullPathNameToRoot()
        {
            string fullPathNameToRoot = "";
            if (ParentNode == null)
            {                                                                                          
                fullPathNameToRoot = Name;                                       
            }
            else
            {                                               
                // Recurses up to the root; e.g. root "设备集合", group "Line1" and device "Pump" give
                // "设备集合.Line1.Pump", the same form as the device paths IoTree compares.
                fullPathNameToRoot = ParentNode.GetFullPathNameToRoot() + "." + Name;
            }
            return fullPathNameToRoot;
        }

        #endregion
    }
}
