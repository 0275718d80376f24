/*
 * Hosts a supplied CustomDataGridView in a tag edit window and routes its save button. If anything
 * subscribes to NotifySave, save clicks go to those subscribers. Otherwise the window saves the
 * grid's view model itself behind a progress animation. Confirm saves the tree view model first
 * and Cancel does not. Both buttons then rebuild Source by merging the key-value dictionary module
 * object into a new ObjSource, so Source is replaced after either button.
 */
namespace ZALVIRIO.SCADA.TagConfig.View
{
    using ZALVIRIO.SCADA.Common;
    using ZALVIRIO.SCADA.Common.Log;
    using ZALVIRIO.SCADA.Tag;
    using ZALVIRIO.SCADA.TagConfig.ViewModel;
    using ZALVIRIO.SCADA.UICommon.AutoUI;
    using ZALVIRIO.SCADA.UICommon.Controls.ProgressBars;
    using ZALVIRIO.SCADA.UICommon.View;
    using ZALVIRIO.SCADA.UICommon.ViewModel;
    using ZALVIRIO.SCADA.UICore;
    using ZALVIRIO.SCADA.UICore.Command;
    using System;
    using System.Collections.Generic;
    using System.Windows;

    /// <summary>
    /// TagEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TagEditWindow
    {
        public TagTreeDataGridViewModel TagTreeDataGridViewModel { get; set; }

        public TagTreeDataGridView TagView { get; set; }

        public Dictionary<string, object> Source { get; set; }

        /// <summary>
        /// 编辑窗口全程使用的同下方属性的控件；
        /// </summary>
        public CustomDataGridView TagDataGridView { get; set; }


        public TagEditWindow(CustomDataGridView customDataGridView, TagTreeDataGridViewModel tagTreeDataGridViewModel)
        {
            this.InitializeComponent();
            this.TagTreeDataGridViewModel = tagTreeDataGridViewModel;
            this.TagDataGridView = customDataGridView;
            // The handler is never unsubscribed, so the grid keeps a reference to this window for
            // as long as the grid's event holds it.
            this.TagDataGridView.SaveButtonClick += this.SaveClick;
            this.TagEditView.Children.Add(this.TagDataGridView);
        }

        public event EventHandler NotifySave;

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // A subscriber takes over saving completely: the built-in Save runs only when
            // NotifySave has no handlers.
            if (this.NotifySave == null)
            {
                this.Save();
                return;
            }
            this.NotifySave(this, EventArgs.Empty);
        }

        private void Save()
        {
            if (this.TagDataGridView.ViewModel != null)
            {
                var animationConfig = new ProgressBarAnimation();
                // Exceptions from SaveModel are logged and shown in a message box rather than
                // rethrown. The finally block closes the animation whether or not saving
                // succeeded.
                try
                {
                    animationConfig.ChangeShowMsg("正在保存中...");
                    animationConfig.Show();
                    this.TagDataGridView.ViewModel.SaveModel();
                }
                catch (Exception ex)
                {
                    Logger.Info("保存失败：" + ex);
                    System.Windows.MessageBox.Show("保存失败：" + ex.Message);
                }
                finally
                {
                    animationConfig.Close();
                }
            }
            else
            {
                Logger.Info("ViewModel为null");
            }
        }

        private void Button_Confirm(object sender, RoutedEventArgs e)
        {
            // Null-conditional call: without a tree view model, Confirm skips saving but still
            // refreshes Source.
            this.TagTreeDataGridViewModel?.SaveModel();
            this.GetSource();
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.GetSource();
        }

        private void GetSource()
        {
            var source = UICmdContainer.GetInstance().GetUICmd(ModuleType.KeyValueDictionary).GetModuleObj(null);
            var objSource = new ObjSource();
            objSource.MergeSource(source);
            this.Source = objSource.Source;
        }
    }
}
