using ZALVIRIO.SCADA.Common.Command;
using System.ComponentModel;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    /// <summary>
    /// How a command button lays out icon and text.
    /// </summary>
    public enum DisplayMode
    {
        OnlyText,
        OnlyIcon,
        IconLeft,
        IconRight,
        IconTop,
        IconBottom,
        /// <summary>
        /// 只显示文字（同OnlyText）
        /// </summary>
        TextOnly = OnlyText,
        ContentOnly = OnlyText,
        /// <summary>
        /// 只显示图标（同OnlyIcon）
        /// </summary>
        ImageOnly = OnlyIcon,
        IconWithToolTip = OnlyIcon,
        /// <summary>
        /// 图标加文字（同IconLeft）
        /// </summary>
        Mix = IconLeft,
        BaseButton = IconLeft,
        PannelMode = IconLeft,
    }

    /// <summary>
    /// UI 界面显示的命令（不是 数据操作命令）
    /// </summary>
    public interface IUICommand : ZALVIRIO.SCADA.Common.Command.ICommand, INotifyPropertyChanged, System.Windows.Input.ICommand
    {
        /// <summary>
        /// 预定义图像枚举
        /// </summary>
        IconType IconType { get; set; }
        /// <summary>
        /// UI 上将会显示出Icon
        /// </summary>
        string Icon { get; set; }
        /// <summary>
        /// 显示模式
        /// </summary>
        DisplayMode DisplayMode { get; set; }
        /// <summary>
        /// UI 界面显示的命令名字
        /// </summary>
        string DisplayName { get; set; }
        /// <summary>
        /// UI 界面显示的命令的说明
        /// </summary>
        string ToolTip { get; set; }
        /// <summary>
        /// 输入键
        /// </summary>
        string InputKey { get; set; }
        /// <summary>
        /// UI命令类型
        /// </summary>
        UICommandType UICommandType { get; set; }
    }
}
