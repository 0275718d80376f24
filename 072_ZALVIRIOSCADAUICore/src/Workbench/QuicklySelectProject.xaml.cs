/*
 * Project picker shown as window content: it binds to the current ProjectRecordList, preselects
 * the last project picked in this process, and on double-click records the chosen row and raises
 * NotifyClose with a true result. CreateWindowSetting supplies the fixed-size, centered window
 * that hosts it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Project.Model;

namespace ZALVIRIO.SCADA.UICore.Workbench
{
    /// <summary>
    /// QuicklySelectProject.xaml 的交互逻辑
    /// </summary>
    public partial class QuicklySelectProject: INotifyClose
    {
        public event EventHandler<DialogResultEventArgs> NotifyClose;

        /// <summary>
        /// Static, so the last choice is shared by every instance for the life of the process.
        /// </summary>
        private static string _lastSelectedProjectPath;

        public ProjectRecord SelectedProjectRecord
        {
            get; private set; 
        }

        public QuicklySelectProject()
        {
            var ctx = ProjectRecordList.CurrentProjectRecordList;
            DataContext = ctx;
            InitializeComponent();

            if (_lastSelectedProjectPath != null)
            {
                // If that project is no longer listed, row is null and nothing is selected.
                var row = ctx.ProjectRecords.FirstOrDefault(item => item.ProjectPath == _lastSelectedProjectPath);
                MyDataGrid.SelectedItem = row;
            }
        }

        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var row = MyDataGrid.SelectedItem as ProjectRecord;
            // A double-click with no selected row leaves the dialog open.
            if (row != null)
            {
                SelectedProjectRecord = row;
                _lastSelectedProjectPath = row.ProjectPath;

                if (NotifyClose != null)
                    NotifyClose(this, new DialogResultEventArgs(true));
            }
        }

        public MellariaWindowSetting CreateWindowSetting()
        {
            MellariaWindowSetting setting = new MellariaWindowSetting();
            setting.ResizeMode = ResizeMode.NoResize;
            setting.Title = "请选择工程";
            setting.WindowStartupLocation =WindowStartupLocation.CenterScreen;
            setting.Width = 540;
            setting.Height = 350;
            setting.Content = this;
            return setting;
        }

        private void DataGrid_OnSorting(object sender, DataGridSortingEventArgs e)
        {
        }
    }
}
