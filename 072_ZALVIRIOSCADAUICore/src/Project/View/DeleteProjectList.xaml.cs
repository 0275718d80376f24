/*
 * Dialog content asking how a project is to be removed: from the list only, or together with its
 * files. The button handler copies the two radio buttons' states into DeleteOnlyList and
 * DeleteWithFiles, which stay public for the hosting code. Closing the window clears DataContext.
 */
using System;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.UICore.Project.View
{
    /// <summary>
    /// 删除工程列表
    /// </summary>
    public partial class DeleteProjectList : IDisposable
    {
        /// <summary>
        /// 仅仅从列表中删除
        /// </summary>
        public bool DeleteOnlyList { get; set; }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        public bool DeleteWithFiles { get; set; }

        //删除工程按钮选中

        /// <summary>
        /// ctor
        /// </summary>
        public DeleteProjectList()
        {
            InitializeComponent();
            // The list-only option is preselected, so a click without changing the choice sets
            // DeleteOnlyList to true.
            RadioButton.IsChecked = true;
        }

        /// <summary>
        /// 取消相应按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool. A null state leaves the matching property at its
            // previous value, which is false unless it was set earlier.
            if (RadioButton.IsChecked != null)
            {
                DeleteOnlyList = RadioButton.IsChecked.Value;
            }
            if (RadioButton1.IsChecked != null)
            {
                DeleteWithFiles = RadioButton1.IsChecked.Value;
            }
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteProjectList_OnClosed(object sender, System.EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// 清空数据上下文
        /// </summary>
        public void Dispose()
        {
            DataContext = null;
        }

        /// <summary>
        /// 窗口设置
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            // Sizes the window to its content but never below 285 by 130; it is centred, cannot be
            // resized and is hidden from the taskbar.
            return new MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                Title = title,
                Content = this,
                MinWidth = 285,
                MinHeight = 130
               
                
            };

        }
    }
}
