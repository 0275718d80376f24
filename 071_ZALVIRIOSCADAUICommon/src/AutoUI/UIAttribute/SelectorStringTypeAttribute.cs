/*
 * Attribute choosing which picker accompanies a string property, plus an optional command name;
 * with no argument Selector is Default. SelectorType gives several names to the same values: File
 * and FilePath equal FileSelector (1), and Button, Combination and TextBox equal UserDefine (3).
 */
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute
{
    public class StringTypeAttribute : Attribute
    {
        public StringTypeAttribute(SelectorType selector = SelectorType.Default)
        {
            Selector = selector;
        }
        public SelectorType Selector { get; set; }
        public string CommandName { get; set; }
    }

    /// <summary>
    /// Code switching on SelectorType can only distinguish the five distinct values 0 to 4.
    /// </summary>
    public enum SelectorType
    {
        /// <summary>
        /// 默认
        /// </summary>
        Default = 0,
        /// <summary>
        /// 文件选择框
        /// </summary>
        FileSelector = 1,
        /// <summary>
        /// 文件夹选择框
        /// </summary>
        FolderSelector = 2,
        /// <summary>
        /// 自定义
        /// </summary>
        UserDefine = 3,
        /// <summary>
        /// 无选择框，只显示CommandName命令按钮
        /// </summary>
        None = 4,
        /// <summary>
        /// 文件选择框（同FileSelector）
        /// </summary>
        File = FileSelector,
        FilePath = FileSelector,
        /// <summary>
        /// 文本框旁显示CommandName命令按钮（同UserDefine）
        /// </summary>
        Button = UserDefine,
        Combination = UserDefine,
        TextBox = UserDefine,
    }
}
