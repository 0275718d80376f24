using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.Reference.ViewModel
{
    /// <summary>
    /// 重命名影响的对象树：根节点下按全名各段分组，每个节点的 RealFullname 为它代表的对象全名
    /// </summary>
    public class RenameGroupTreeNodeViewModel : TreeNodeBaseViewModel
    {
        private string _name;
        public override string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 节点代表的对象全名，右侧据此显示引用
        /// </summary>
        public string RealFullname { get; set; }

        public RenameGroupTreeNodeViewModel()
        {
            ContextMenu?.Clear();
            AllowReName = false;
            IsExpanded = true;
        }

        /// <summary>
        /// 根节点：受影响对象的全名逐段建成子树
        /// </summary>
        public RenameGroupTreeNodeViewModel(string renameFullName, Dictionary<string, IRefObject> objRefInfos) : this()
        {
            Name = renameFullName;
            RealFullname = renameFullName;
            var nodes = new Dictionary<string, RenameGroupTreeNodeViewModel>();
            foreach (var fullName in objRefInfos.Keys.Where(k => !string.IsNullOrEmpty(k)).OrderBy(k => k))
            {
                RenameGroupTreeNodeViewModel parent = this;
                var segments = fullName.Split('.');
                for (int i = 0; i < segments.Length; i++)
                {
                    var path = string.Join(".", segments, 0, i + 1);
                    if (!nodes.TryGetValue(path, out var node))
                    {
                        node = new RenameGroupTreeNodeViewModel { Name = segments[i], RealFullname = path };
                        nodes.Add(path, node);
                        parent.AddChild(node);
                    }
                    parent = node;
                }
            }
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            return new RenameGroupTreeNodeViewModel();
        }

        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }
    }
}
