using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    /// <summary>
    /// TreeViewItem绑定需要继承的接口
    /// </summary>
    public interface ITreeViewModel
    {
        /// <summary>
        /// 被选中的 TreeNode
        /// </summary>
        ITreeViewModel SelectedTreeNode { get; set; }

        /// <summary>
        /// CheckBox显示属性
        /// </summary>
        Visibility CheckAllVisibility { get; set; }

        /// <summary>
        /// 节点名称
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Text shown on the node, which can differ from Name.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// A predefined icon; Custom means TreeItemIcon supplies the image path.
        /// </summary>
        IconType IconType { get; set; }

        /// <summary>
        /// PNG文件路径
        /// </summary>
        string TreeItemIcon { get; set; }

        /// <summary>
        /// PNG显示属性
        /// </summary>
        Visibility PngVisibility { get; set; }

        /// <summary>
        /// Svg显示属性
        /// </summary>
        Visibility SvgVisibility { get; set; }

        /// <summary>
        /// 是否展开，当当节点属性改变会自动展开
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// 是否被选中
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// 是否容许重命名
        /// </summary>
        bool AllowReName { get; set; }

        /// <summary>
        /// 可视化属性
        /// </summary>
        Visibility Visibility { get; set; }

        /// <summary>
        /// Image图像宽度
        /// </summary>
        int ImageWidth { get; set; }

        /// <summary>
        /// Image图像高度
        /// </summary>
        int ImageHeight { get; set; }

        /// <summary>
        /// CheckBox出现属性
        /// </summary>
        Visibility CheckBoxVisibility { get; set; }

        /// <summary>
        /// TreeViewItem的TexBox的出现属性
        /// </summary>
        Visibility TreeViewItemTextBoxVisibility { get; set; }

        /// <summary>
        /// TreeViewItem的TexBlock的出现属性
        /// </summary>
        Visibility TreeViewItemTextBlockVisibility { get; set; }

        /// <summary>
        /// 带高亮的文本块
        /// </summary>
        Visibility HightlightTreeViewItemTextBlockVisibility { get; set; }

        /// <summary>
        /// 工具提示
        /// </summary>
        string ToolTip { get; set; }
    }
}
