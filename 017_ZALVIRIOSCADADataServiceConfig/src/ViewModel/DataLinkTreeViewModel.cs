/*
 * Represents the data link tree. One constructor makes the root node for a DataServer, the other a
 * node for a single DataLink with add, delete and rename menu entries. Loading a link node sets
 * its name, blocks renaming or deleting for WebAPI and OPC UA server links, and creates its editor
 * view by reflection, keeping the view's model as DataCollection. Adding a sibling opens the
 * creation dialog and, if a link comes back, inserts it under the same parent. Saving writes the
 * name and then the editor data back.
 */
using System;
using System.Windows.Controls;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.DataServiceConfig.View;
using ZALVIRIO.SCADA.UICommon.Interfaces;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public class DataLinkTreeViewModel : TreeNodeBaseViewModel
    {
        private DataLinkViewModel _dataLinkViewModel;

        public BaseView View { get; set; }

        protected override bool IsModelMap { get; set; } = true;

        public DataLinkTreeViewModel(DataServer dataServer,DataLinkViewModel dataLinkViewModel)
        {
            Name = dataServer.Name;
            Model = dataServer;
            _dataLinkViewModel = dataLinkViewModel;
        }

        public DataLinkTreeViewModel(DataLink dataLink, DataLinkViewModel dataLinkViewModel)
        {
            // The server constructor sets none of this, so only link nodes get these context menus
            // and the data link icon.
            RightContextName_AddSameLevelNode = "添加";
            RightContextName_DeleteCurrentNode = "删除";
            Model = dataLink;
            _dataLinkViewModel = dataLinkViewModel;
            // The menu is cleared first so that only these three entries remain.
            ContextMenu.Clear();
            AddContext_AddSameLevelNode();
            AddContext_DeleteCurrentNode();
            AddContext_ReName();
            LoadModel();
            IconType = IconType.DataLink;
        }


        public override object AddSameLevelNode(params object[] parameters)
        {
            try
            {
                // A null result means the dialog produced no link, and nothing is added.
                var model = CreateTreeNodeViewModel();
                if (model == null) return null;
                model.Parent = Parent;
                if (Parent != null && Parent is TreeNodeBaseViewModel)
                {
                    (Parent as TreeNodeBaseViewModel).AddChild(model);
                }
                else
                {
                    // Without a tree node parent, the new node is not attached, and neither the
                    // selection nor the modify flag changes.
                    return null;
                }
                model.IsEditing = true;
                ChangeTreeViewSelectedItemToNewTreeNode(model, true);
                IsModify = true;
            }
            catch (Exception)
            {
                throw;
            }
            // Returns null on every path; the effect is the new child, selected and in rename
            // mode.
            return null;
        }

        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {

            // The parent node is passed so the dialog can test proposed names against the existing
            // siblings.
            CreateDataLinkView createDataLinkView = new CreateDataLinkView(new CreateDataLinkViewModel(ParentNode as DataLinkTreeViewModel));

            ScadaWorkbenchManager.ShowWindow(createDataLinkView.CreateWindowSetting("新建互联互通项目"));
            DataLink dataLink = createDataLinkView.DataLink;
            if (dataLink == null)
                return null;
            return new DataLinkTreeViewModel(dataLink, _dataLinkViewModel);
        }

        public override void LoadModel()
        {
            var dataLink = Model as DataLink;
            if (dataLink == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            Name = dataLink.Name;
            if (dataLink is DataService.WebAPI.WebApiLink)
            {
                // WebAPI links get a fixed name and cannot be deleted or renamed. An OPC UA server
                // config also gets a fixed name but can still be deleted.
                Name = "WebAPI";
                AllowDelete = false;
                AllowReName = false;
            }
            if (dataLink.LinkConfig is DataService.OPCUAServer.OPCUAServerLinkConfig)
            {
                Name = "OPCUAServer";
                AllowReName = false;
            }


            //程序配置文件树节点解析插件初始化时未注册程序配置文件类型，故使用此方式
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The view type comes from DevType and is built with the link and the owning
                // DataLinkViewModel as arguments. This runs on the UI thread because it creates a
                // WPF view.
                View = ReflexHelper.GetInstance<BaseView>(dataLink.LinkConfig.DevType, dataLink, _dataLinkViewModel);
                DataCollection = View.ViewModel;
            });

        }

        public override void SaveModel()
        {
            var dataLink = Model as DataLink;
            if (dataLink == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            if (!(Model is DataService.WebAPI.WebApiLink))
            {
                // A WebAPI link keeps its own stored name, since its node only shows the fixed
                // label "WebAPI".
                dataLink.Name = this.Name;
            }
                // The editor view model then writes its settings; nothing is written when no view
                // model was set.
                DataCollection?.SaveModel();
        }
    }
}
