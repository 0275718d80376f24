/*
 * Supplies the presentation side of commands: UICommandHelper maps each IconType to a label and a
 * pack URI of an image in this assembly's Resources/Images folder, and turns a command's InputKey
 * text into keyboard InputBindings on an element. UICommand extends Command with icon, layout,
 * caption, tooltip and shortcut properties that raise change notification. A caller sets InputKey
 * on the command first and then passes element and command to SetControlCommandBingWithInputKey.
 * The caption falls back to the command's Name and the tooltip to the caption.
 */
using ZALVIRIO.SCADA.Common.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    /// <summary>
    /// Static helpers that keep no state; nothing records which elements already got bindings, so
    /// calling the binding method twice for the same pair adds each shortcut twice.
    /// </summary>
    public class UICommandHelper
    {
        /// <summary>
        /// Returns the image URI and sets text to the label for the given icon type; a value
        /// without a case returns empty strings for both, so callers get no image and no label
        /// rather than an error.
        /// </summary>
        public static string GetIconPathWithIconType(IconType iconType, out string text)
        {
            string path = string.Empty;
            text = string.Empty;
            switch (iconType)
            {
                case IconType.Insert:
                    text = "插入";
                    // Every URI uses the application pack scheme pointing at this assembly's
                    // component resources, so the image files have to be built into
                    // ZALVIRIO.SCADA.UICommon as resources.
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Insert.svg";
                    break;
                case IconType.Add:
                    text = "添加";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/add.svg";
                    break;
                case IconType.BatchAdd:
                    text = "批量添加";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/BatchAdd.svg";
                    break;
                case IconType.Delete:
                    text = "删除";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Delete.svg";
                    break;
                case IconType.Save:
                    text = "保存";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Save.svg";
                    break;
                // Close and Closed give the same label and the same Close.svg, so the two values
                // look identical on screen.
                case IconType.Close:
                    text = "关闭";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Close.svg";
                    break;
                case IconType.Import:
                    text = "导入";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Import.svg";
                    break;
                case IconType.Export:
                    text = "导出";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Export.svg";
                    break;
                case IconType.Exit:
                    text = "退出";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Exit.svg";
                    break;
                case IconType.LabelClear:
                    text = "清除";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/LabelClear.svg";
                    break;
                case IconType.Move:
                    text = "移动";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Move.svg";
                    break;
                case IconType.SelectedAll:
                    text = "全选";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/SelectedAll.svg";
                    break;
                case IconType.Search:
                    text = "搜索";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Search.svg";
                    break;
                // Several cases use an image whose file name differs from the enum name, as here
                // and for Rename, Filter, Copy, Earth and Event, so renaming an image means
                // finding its case by path, not by name.
                case IconType.Modify:
                    text = "修改";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/EditEntity.svg";
                    break;
                case IconType.Edit:
                    text = "编辑";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Edit.svg";
                    break;
                case IconType.Rename:
                    text = "重命名";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/ClipboardVariantEdit.svg";
                    break;
                case IconType.Filter:
                    text = "过滤";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/FilterText.svg";
                    break;
                case IconType.Copy:
                    text = "复制";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/ContentCopy.svg";
                    break;
                case IconType.Paste:
                    text = "粘贴";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Paste.svg";
                    break;
                case IconType.Cut:
                    text = "剪切";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Cut.svg";
                    break;
                case IconType.AddEntity:
                    text = "新建";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/AddEntity.svg";
                    break;
                case IconType.AddLabel:
                    text = "新建标签";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/AddLabel.svg";
                    break;
                case IconType.Backup:
                    text = "备份";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Backup.svg";
                    break;
                case IconType.Check:
                    text = "查看";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Check.svg";
                    break;
                case IconType.Closed:
                    text = "关闭";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Close.svg";
                    break;
                case IconType.Dev:
                    text = "设备";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Dev.svg";
                    break;
                case IconType.DevGroup:
                    text = "设备分组";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/DevGroup.svg";
                    break;
                case IconType.Favorites:
                    text = "收藏";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Favorites.svg";
                    break;
                case IconType.Group:
                    text = "组";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Group.svg";
                    break;
                case IconType.Installation:
                    text = "安装";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Installation.svg";
                    break;
                case IconType.OpenFile:
                    text = "打开文件";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/OpenFile.svg";
                    break;
                case IconType.Play:
                    text = "运行";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Play.svg";
                    break;
                case IconType.Queue:
                    text = "消息队列";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Queue.svg";
                    break;
                case IconType.Recovery:
                    text = "还原";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Recovery.svg";
                    break;
                case IconType.Warning:
                    text = "报警";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Warning.svg";
                    break;
                case IconType.WebApi:
                    text = "WebApi";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/WebApi.svg";
                    break;
                case IconType.Refresh:
                    text = "刷新";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Refresh.svg";
                    break;
                case IconType.Earth:
                    text = "地球";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Globe.svg";
                    break;
                case IconType.OK:
                    text = "确定";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/OK.svg";
                    break;
                case IconType.MoveUp:
                    text = "上移";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/MoveUp.svg";
                    break;
                case IconType.MoveDown:
                    text = "下移";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/movedown.svg";
                    break;
                // Object, Property, Method and Tree point to PNG files while the other cases use
                // SVG, so whatever loads these paths has to accept both formats.
                case IconType.Object:
                    text = "对象";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Object.png";
                    break;
                case IconType.Property:
                    text = "属性";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Property.png";
                    break;
                case IconType.Method:
                    text = "方法";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Method.png";
                    break;
                case IconType.ParentObject:
                    text = "对象集合";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/ParentObject.svg";
                    break;
                case IconType.Command:
                    text = "命令集合";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Command.svg";
                    break;
                case IconType.Stop:
                    text = "停止";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Stop.svg";
                    break;
                case IconType.Empty:
                    text = "清空";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Empty.svg";
                    break;
                case IconType.Log:
                    text = "日志";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Log.svg";
                    break;
                case IconType.Recipe:
                    text = "配方";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Recipe.svg";
                    break;
                case IconType.EventGroup:
                    text = "事件组";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/EventGroup.svg";
                    break;
                case IconType.Event:
                    text = "事件";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/EventFlash.svg";
                    break;
                case IconType.Notification:
                    text = "通知";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Notification.svg";
                    break;
                case IconType.Database:
                    text = "数据库配置";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Database.svg";
                    break;
                case IconType.Tree:
                    text = "树";
                    path = "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Tree.png";
                    break;
                // Unlisted values leave path and text at their empty starting values.
                default:
                    break;
            }
            return path;
        }


        /// <summary>
        /// Binds each comma-separated shortcut in the command's InputKey to the command on the
        /// given element, e.g. "Ctrl+S,F2" adds two InputBindings. Tokens that GetKeyGesture
        /// rejects with null are skipped silently, an empty or null InputKey adds nothing, and a
        /// null command throws when its InputKey is read.
        /// </summary>
        public static void SetControlCommandBingWithInputKey(UIElement uIElement, IUICommand command)
        {
            if (!string.IsNullOrEmpty(command.InputKey))
            {
                var strKeys = command.InputKey.Split(',');
                if (strKeys != null && strKeys.Length > 0)
                {
                    foreach (var item in strKeys)
                    {
                        var keyGesture = GetKeyGesture(item);
                        if (keyGesture != null)
                        {
                            // The binding holds the command itself, so pressing the shortcut goes
                            // through the same Execute and CanExecute as any other invocation of
                            // that command.
                            uIElement.InputBindings.Add(new InputBinding(command, keyGesture));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses one shortcut of the form "Mod+Mod+Key": every part before the last must be a
        /// known modifier and the last must name a Key, or null is returned. For "Ctrl+Shift+S" the
        /// loop maps Ctrl to Control and Shift to Shift, ORs them into Control|Shift and builds
        /// KeyGesture(Key.S, Control|Shift); "F5" has one part and no modifiers and gives
        /// KeyGesture(Key.F5).
        /// </summary>
        public static KeyGesture GetKeyGesture(string inputKey)
        {
            if (string.IsNullOrEmpty(inputKey))
            {
                return null;
            }
            KeyGesture inputGesture;
            // Starts as the zero value, ModifierKeys.None, so no prefix or a prefix of only "None"
            // leads to the single-argument constructor below.
            ModifierKeys modifierKey = new ModifierKeys();
            try
            {
                var keys = inputKey.Split('+');
                if (keys == null || keys.Length == 0)
                {
                    return null;
                }
                if (keys.Length > 1)
                {
                    for (int i = 0; i < keys.Length - 1; i++)
                    {
                        ModifierKeys modifierKeyTemp;
                        // Modifier names go through GetModifierKey, whose switch is
                        // case-sensitive, so "ctrl" or "Control" map to an empty string, TryParse
                        // fails and the whole shortcut is rejected even though TryParse itself
                        // ignores case.
                        if (!Enum.TryParse(GetModifierKey(keys[i].Trim()), true, out modifierKeyTemp))
                        {
                            return null;
                        }
                        modifierKey |= modifierKeyTemp;
                    }
                }
                Key mainKey = new Key();
                // The key part is not trimmed and is matched ignoring case, so "s" and "S" both
                // give Key.S; Enum.TryParse also accepts a numeric string as a raw Key value.
                if (!Enum.TryParse(keys[keys.Length - 1], true, out mainKey))
                {
                    return null;
                }
                if (modifierKey == ModifierKeys.None)
                {
                    // The KeyGesture constructors throw for combinations WPF does not allow as
                    // gestures, such as a plain letter with no modifier; that exception is not
                    // turned into null but passes through the catch below to the caller.
                    inputGesture = new KeyGesture(mainKey);
                }
                else
                {
                    inputGesture = new KeyGesture(mainKey, modifierKey);
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged and keeps the stack trace, so the try/catch does not change
                // what callers see.
                throw;
            }
            return inputGesture;
        }

        /// <summary>
        /// Maps the short modifier names used in shortcut strings to ModifierKeys member names,
        /// e.g. "Ctrl" to "Control" and "Win" to "Windows"; any other text, including a different
        /// case, returns an empty string for the caller to reject.
        /// </summary>
        private static string GetModifierKey(string modifier)
        {
            string name = string.Empty;
            switch (modifier)
            {
                case "None":
                    name = "None";
                    break;
                case "Alt":
                    name = "Alt";
                    break;
                case "Ctrl":
                    name = "Control";
                    break;
                case "Shift":
                    name = "Shift";
                    break;
                case "Win":
                    name = "Windows";
                    break;
                default:
                    break;
            }
            return name;
        }
    }

    /// <summary>
    /// Command with the display settings a view binds to; each notifying setter raises
    /// OnPropertyChanged only when the value actually changes, so assigning the current value
    /// raises nothing.
    /// </summary>
    public class UICommand : Command, IUICommand
    {
        /// <summary>
        /// Icon and IconType are stored separately and neither updates the other; the helper's
        /// lookup from IconType to a path is not applied here.
        /// </summary>
        private IconType _iconType;

        public IconType IconType
        {
            get => _iconType;
            set { if (value != _iconType) { _iconType = value; OnPropertyChanged("IconType"); } }
        }
        private string _icon;

        public string Icon
        {
            get => _icon;
            set { if (value != _icon) { _icon = value; OnPropertyChanged("Icon"); } }
        }

        /// <summary>
        /// Plain auto-property defaulting to Button that raises no change event when it is
        /// reassigned.
        /// </summary>
        public UICommandType UICommandType { get; set; } = UICommandType.Button;

        /// <summary>
        /// Backing field for DisplayMode, which defaults to IconLeft.
        /// </summary>
        private DisplayMode _direction = DisplayMode.IconLeft;

        public DisplayMode DisplayMode
        {
            get => _direction;
            set { if (value != _direction) { _direction = value; OnPropertyChanged("DisplayMode"); } }
        }

        private string _displayName;

        public string DisplayName
        {
            // Falls back to the base Command's Name when no caption is set, so a UICommand built
            // with a null or empty header shows its Name.
            get => !string.IsNullOrEmpty(_displayName) ? _displayName : base.Name;
            set { if (value != _displayName) { _displayName = value; OnPropertyChanged("DisplayName"); } }
        }


        private string _toolTip;

        public string ToolTip
        {
            // Falls back to DisplayName and through it to Name, so with only Name set, Name,
            // caption and tooltip all read the same text.
            get => !string.IsNullOrEmpty(_toolTip) ? _toolTip : DisplayName;
            set { if (value != _toolTip) { _toolTip = value; OnPropertyChanged("ToolTip"); } }
        }

        private string _inputKey;

        /// <summary>
        /// Comma-separated shortcut list in the format GetKeyGesture parses; UICommandHelper reads
        /// it only when its binding method is called, so changing it afterwards leaves existing
        /// InputBindings as they were.
        /// </summary>
        public string InputKey
        {
            get => _inputKey;
            set { if (value != _inputKey) { _inputKey = value; OnPropertyChanged("InputKey"); } }
        }
        /// <summary>
        /// Hands the execute, can-execute and completion delegates to Command and uses header as
        /// the caption; a null header leaves DisplayName unset, so it reads Name.
        /// </summary>
        public UICommand(ZALVIRIO.SCADA.Common.Command.CustomDelegate.DelegateCommand excuteMethod, Func<bool> canExecuteMethod = null, ZALVIRIO.SCADA.Common.Command.CustomDelegate.DelegateCommand excuteCompleted = null, string header = null) : base(excuteMethod, canExecuteMethod, excuteCompleted)
        {
            this.DisplayName = header;
        }
    }
}
