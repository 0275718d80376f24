using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.PermissionConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.PermissionConfig.View
{
    /// <summary>
    /// 选择权限：确定后 ViewModule.InitString 为勾选的权限，取消时不变
    /// </summary>
    public class EditPermissionView : UserControl, INotifyClose
    {
        public PermissionsEditViewModel ViewModule { get; }

        public event EventHandler<DialogResultEventArgs> NotifyClose;

        public EditPermissionView(Dictionary<string, PermissionViewModel> dicSource, string initString)
        {
            ViewModule = new PermissionsEditViewModel(dicSource, initString);
            var list = new StackPanel { Margin = new Thickness(5) };
            foreach (var name in ViewModule.Names)
            {
                var box = new CheckBox { Content = name, IsChecked = ViewModule.Selected.Contains(name), Margin = new Thickness(3) };
                box.Checked += (s, e) => ViewModule.Selected.Add(name);
                box.Unchecked += (s, e) => ViewModule.Selected.Remove(name);
                list.Children.Add(box);
            }
            Content = DialogPanel.Create(list, () => { ViewModule.SaveModel(); NotifyClose?.Invoke(this, new DialogResultEventArgs(true)); },
                () => NotifyClose?.Invoke(this, new DialogResultEventArgs(false)));
        }

        public MellariaWindowSetting CreateWindowSetting()
        {
            return DialogPanel.Setting(this, "选择权限");
        }
    }
}
