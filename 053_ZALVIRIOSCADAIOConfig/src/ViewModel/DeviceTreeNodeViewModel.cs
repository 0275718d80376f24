/*
 * Models one node of the IO configuration device tree. Each node wraps a DeviceGroup that is
 * either a plain group or a single device, recorded in IsDevice. LoadModel turns a group into a
 * device grid and a device into its tag list, held in DataCollection. The tree commands (add,
 * rename, move, delete) keep the tree's ChildViewModels and the parent's DeviceDataGridViewModel
 * rows in step. New groups are inserted ahead of the first device among siblings. Deleting or
 * moving also rewrites the redundancy device lists that RddcConvertHelper gathers from the root
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.IOConfig.View;
using ZALVIRIO.SCADA.IOConfig.ViewModel.Redundancy;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class DeviceTreeNodeViewModel : TreeNodeBaseViewModel
    {
        /// <summary>
        /// 是否是设备
        /// </summary>
        private bool _isDevice = false;
        /// <summary>
        /// model 转换器
        /// </summary>
        protected override bool IsModelMap
        {
            get; set;
        }

        /// <summary>
        /// DAQ 管理者
        /// </summary>
        public IOCore.DAQManager DAQManager { get; set; }

        /// <summary>
        /// 是否是设备
        /// </summary>
        public bool IsDevice
        {
            get
            {
                return _isDevice;
            }

            set
            {
                // Passing true marks the node as a device leaf: it gets no siblings, no children
                // and no drops, and the tree cannot delete it, but it can be dragged. Passing
                // false leaves _isDevice unchanged and only turns dragging off.
                if (value)
                {
                    _isDevice = value;
                    if (value)
                    {
                        AllowAddSameLevelNode = false;
                        AllowAddSubNode = false;
                        AllowMove = true;
                        AllowMoveToThisNode = false;
                        AllowDelete = false;
                        TreeItemIcon =
                            "pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Dev.svg";
                    }

                    // The change notification fires only on the true branch, because the false
                    // branch never changes the value.
                    OnPropertyChanged("IsDevice");
                }
                else
                    AllowMove = false;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="dAQManager"></param>
        public DeviceTreeNodeViewModel(IOCore.DAQManager dAQManager)
        {
            // This constructor registers no context menu and does not call LoadModel, so the
            // manager's node gets no DataCollection here.
            DAQManager = dAQManager;
            Model = dAQManager;
        }

        /// <summary>
        /// Model为DeviceGroup的构造函数。
        /// </summary>
        /// <param name="deviceGroup"></param>
        public DeviceTreeNodeViewModel(DeviceGroup deviceGroup)
        {
            // 增加设备
            AddContextMenu(
                "添加设备",
                 IconType.DeviceSet,
                 new DelegateCommand(AddDevice),
                 CanExecuteAddDevice
                );

            // 修改设备
            AddContextMenu(
                "修改设备",
                 IconType.ChangeDeviceProperty,
                 new DelegateCommand(ModifyDevice),
                 CanExecuteModifyDevice
            );

            // 删除设备
            AddContextMenu(
                "删除设备",
                 IconType.DelTag,
                 new DelegateCommand(DeleteDevice),
                 CanExecuteDeleteDevice
            );


            // Model must be set before LoadModel runs, because LoadModel reads it to choose Name
            // and DataCollection.
            Model = deviceGroup;
            LoadModel();
        }

        /// <summary>
        /// 创建树节点
        /// </summary>
        /// <returns></returns>
        public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
        {
            TreeNodeBaseViewModel rTreeNodeBaseViewModel = null;

            try
            {
                // The new group takes its DAQManager from the parent of RootTreeNode, so that
                // parent has to be a DeviceTreeNodeViewModel holding the manager.
                rTreeNodeBaseViewModel = new DeviceGroupTreeNodeViewModel(new DeviceGroup((RootTreeNode.Parent as DeviceTreeNodeViewModel).DAQManager, false));
            }
            catch (Exception)
            {
                // Rethrows unchanged, so the try/catch of AddSameLevelNode or the caller handles
                // the failure.
                throw;
            }
            return rTreeNodeBaseViewModel;
        }

        /// <summary>
        /// 修改节点名称完成
        /// </summary>
        /// <param name="oldNodeName"></param>
        /// <param name="newNodeName"></param>
        public override void AfterModifyNodeName(string oldNodeName, string newNodeName)
        {
            // Only a real rename, with both names non-empty and different, is forwarded to the
            // parent's device grid so its row follows the new name. If the parent or its grid is
            // missing, the method returns without doing anything.
            if(string.IsNullOrEmpty(oldNodeName)||string.IsNullOrEmpty(newNodeName))
            {
                return;
            }

            if(newNodeName == oldNodeName)
            {
                return;
            }

            if(ParentNode==null)
            {
                return;
            }

            if(ParentNode.DataCollection==null)
            {
                return;
            }

            DeviceDataGridViewModel deviceDataGridViewModel = ParentNode.DataCollection as DeviceDataGridViewModel;
            if(deviceDataGridViewModel==null)
            {
                return;
            }

            deviceDataGridViewModel.DeviceNameChangeHandler(new NameChangedArgs(oldNodeName, newNodeName, true));
        }

        /// <summary>
        /// 替换
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public override void Replace(string oldName, string newName)
        {
            // The reference rename is scoped to the parent's full name. Without a parent the path
            // is null, and if ReferenceAccess is null nothing happens.
            var path = Parent?.FullName;
            ScadaWorkbenchManager.ReferenceAccess?.Replace(oldName, newName, path);
        }

        /// <summary>
        /// 添加同级树节点
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object AddSameLevelNode(params object[] parameters)
        {
            try
            {
                var tNode = CreateTreeNodeViewModel();
                if (tNode == null)
                {
                    return null;
                }
                tNode.Parent = Parent;
                // The sibling's name is drawn from this node's GetNewGroupName, starting from
                // NewGroupDefaultName and counter 1.
                tNode.Name = GetNewGroupName(NewGroupDefaultName, 1);
                //插入在设备集合下的第一位
                int position = 0;
                // The loop counts the leading groups. For children [G1, G2, D1] the position is 2,
                // so the new group lands just before D1. With no devices the position equals the
                // count and the group is appended. Every child is assumed to be a
                // DeviceTreeNodeViewModel.
                if (ParentNode.ChildViewModels.Count > 0)
                {
                    foreach (var item in ParentNode.ChildViewModels)
                    {
                        DeviceTreeNodeViewModel model = item as DeviceTreeNodeViewModel;
                        if ((model as DeviceTreeNodeViewModel).IsDevice)
                        {
                            break;
                        }
                        else
                            position++;
                    }
                }
                
                ParentNode.InsertChild(position, tNode);
                // The new node opens in edit mode and becomes the tree's selection, so its name
                // can be typed right away.
                tNode.IsEditing = true;
                ChangeTreeViewSelectedItemToNewTreeNode(tNode);
                IsModify = true;
            }
            catch (Exception exception)
            {
                Logger.ErrorException(exception);
                ScadaWorkbenchManager.ShowMessage(exception.Message + exception.StackTrace);
            }

            // Always returns null. Failures are logged and shown to the user instead of being
            // returned.
            return null;
        }

        /// <summary>
        /// 添加子树节点
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object AddChildNode(params object[] parameters)
        {
            try
            {

                int position = 0;
                // Unlike the sibling case, this result is used without a null check, and the name
                // comes from the new node's own GetNewGroupName.
                var tNode = CreateTreeNodeViewModel();
                tNode.IsEditing = true;
                tNode.Parent = this;
                tNode.Name = tNode.GetNewGroupName(NewGroupDefaultName, 1);
                //插入在设备集合下的第一位
                if (ChildViewModels.Count > 0)
                {
                    foreach (var item in ChildViewModels)
                    {
                        DeviceTreeNodeViewModel model = item as DeviceTreeNodeViewModel;
                        if ((model as DeviceTreeNodeViewModel).IsDevice)
                        {
                            break;
                        }
                        else
                            position++;
                    }
                }

                // The same group-before-device position rule applies here, but computed over this
                // node's own children.
                InsertChild(position, tNode);
                ChangeTreeViewSelectedItemToNewTreeNode(tNode);
                   
                IsModify = true;
            }
            catch (Exception exception)
            {
                Logger.ErrorException(exception);
                ScadaWorkbenchManager.ShowMessage(exception.Message + exception.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// 删除当前树节点
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object DeleteCurrentNode(params object[] parameters)
        {
            try
            {
                // Nothing is removed unless the user confirms deletion of the group and all its
                // subgroups.
                if (!ScadaWorkbenchManager.AskQuestion(
                            "请确认是否删除组（" + GetNodeName() + "）及其子组的所有数据", "提示"))
                {
                    return null;
                }
                // The group's path in save format is taken before the base delete runs, and the
                // loop below uses it to find redundancy entries.
                var groupnode = RddcConvertHelper.ConvertToSaveFormat(GetFullPathNameToRoot());
                base.DeleteCurrentNode(null);
                foreach (var curNode in RddcConvertHelper.GetTreeInfoDic(RootTreeNode))
                {
                    // Prefix matching with a trailing dot removes every entry below the group. For
                    // group "A.B" it removes "A.B.Dev1", but not "A.BC.Dev1" or "A.B" itself. A
                    // default device under the group is cleared the same way.
                    curNode.Value.RddcDeviceViewModel.RddcDevices.RemoveAll(s => s.StartsWith(groupnode + "."));
                    if (curNode.Value.RddcDeviceViewModel.DefaultDevice != null && curNode.Value.RddcDeviceViewModel.DefaultDevice.StartsWith(groupnode + "."))
                    {
                        curNode.Value.RddcDeviceViewModel.DefaultDevice = null;
                    }

                }
            }
            catch (Exception exception)
            {
                Logger.ErrorException(exception);
                ScadaWorkbenchManager.ShowMessage(exception.Message + exception.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// 是否能上移
        /// </summary>
        /// <returns></returns>
        public override bool CanExecuteMoveUp()
        {
            // A node without a parent can never move up. Groups may always move up once the base
            // allows it; devices need the check below.
            if (ParentNode != null)
            {
                if (!base.CanExecuteMoveUp())
                {
                    return false;
                }

                if (!IsDevice)
                {
                    return true;
                }

                // A device at the top, or not found in the list, stays put. Otherwise it may move
                // only past another device, so it never rises above a group.
                int index = ParentNode.ChildViewModels.IndexOf(this);
                if (index <= 0)
                {
                    return false;
                }

                var item = ParentNode.ChildViewModels[index - 1] as DeviceTreeNodeViewModel;
                if (item != null && item.IsDevice)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 向上移动
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object MoveUp(params object[] parameters)
        {
            var currentNode = this;
            var parentNode = currentNode.ParentNode;
            var collectionNodes = parentNode?.ChildViewModels;
            // For a device, the matching grid row is found by comparing its "group.name" path with
            // the node's full path after ReplaceName maps the root segment, and that row moves up
            // by one.
            if (IsDevice)
            {
                DeviceDataGridViewModel model = parentNode?.DataCollection as DeviceDataGridViewModel;
                string name =
                    ReplaceName(currentNode.GetFullPathNameToRoot());

                if (model?.ChildViewModels != null)
                {
                    foreach (var item in model?.ChildViewModels)
                    {
                        var childModel = item as DeviceViewModel;
                        var str = childModel?.Device?.DeviceGroupName + "." + childModel?.Device?.Name;
                        if (ReplaceName(str) == name)
                        {
                            int index = model.ChildViewModels.IndexOf(item);

                            // A row already at the top, or one not found, leaves both the grid and
                            // the tree as they are.
                            if (index == 0 || index == -1)
                            {
                                return null;
                            }
                            // Inserting a copy one slot earlier shifts the original down by one,
                            // which is why RemoveAt uses index + 1. For index 3, [a,b,c,X] becomes
                            // [a,b,X,c,X] and then [a,b,X,c].
                            model.ChildViewModels.Insert(index - 1, item);
                            model.ChildViewModels.RemoveAt(index + 1);
                            if (collectionNodes == null)
                            {
                                return null;
                            }

                            int tempindex = collectionNodes.IndexOf(currentNode);

                            if (tempindex == 0)
                            {
                                return null;
                            }
                            //判断是否可以和上一节点交换
                            var tmpNode = ((DeviceTreeNodeViewModel)collectionNodes[tempindex - 1]);
                            // When the sibling above is a group, the loop stops after the grid row
                            // has moved, and the tree node keeps its place.
                            if (!tmpNode.IsDevice)
                            {
                                break;
                            }
                            collectionNodes.Insert(tempindex - 1, currentNode);
                            collectionNodes.RemoveAt(tempindex + 1);
                            currentNode.IsModify = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (collectionNodes == null)
                {
                    return null;
                }

                // A group moves up by one with the same insert-then-remove pattern. At index 0
                // nothing happens.
                int index = collectionNodes.IndexOf(currentNode);
                if (index == 0)
                {
                    return null;
                }
                collectionNodes.Insert(index - 1, currentNode);
                collectionNodes.RemoveAt(index + 1);
                currentNode.IsModify = true;
            }



            return null;
        }

        /// <summary>
        /// 是否能下移
        /// </summary>
        /// <returns></returns>
      
        public override bool CanExecuteMoveDown()
        {
            // A device may always move down once the base allows it. A group may move down only
            // when the next sibling is also a group, so groups stay ahead of devices.
            if (ParentNode != null)
            {
                if (!base.CanExecuteMoveDown())
                {
                    return false;
                }

                if (IsDevice)
                {
                    return true;
                }

                int index = ParentNode.ChildViewModels.IndexOf(this);

                // The next sibling is read at index + 1, which relies on the base check having
                // ruled out the last position.
                var item = ParentNode.ChildViewModels[index + 1] as DeviceTreeNodeViewModel;
                if (item != null && !item.IsDevice)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 向下移动
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override object MoveDown(params object[] parameters)
        {
            var currentNode = this;
            var parentNode = currentNode.ParentNode;
            var collectionNodes = parentNode?.ChildViewModels;

            if (IsDevice)
            {
                DeviceDataGridViewModel model = parentNode?.DataCollection as DeviceDataGridViewModel;
                string name = ReplaceName(currentNode.GetFullPathNameToRoot());

                if (model?.ChildViewModels != null)
                {
                    foreach (var item in model?.ChildViewModels)
                    {
                        var childModel = item as DeviceViewModel;
                        var str = childModel?.Device?.DeviceGroupName + "." + childModel?.Device?.Name;
                        if (ReplaceName(str) == name)
                        {
                            int index = model.ChildViewModels.IndexOf(item);

                            if (index == -1)
                            {
                                return null;
                            }

                            // Inserting two slots on and then removing the old index moves the row
                            // down by one. For index 0, [X,a,b] becomes [X,a,X,b] and then
                            // [a,X,b].
                            model.ChildViewModels.Insert(index + 2, item);
                            model.ChildViewModels.RemoveAt(index);

                            if (collectionNodes == null)
                            {
                                return null;
                            }

                            int tempindex = collectionNodes.IndexOf(currentNode);
                            // The tree node moves down the same way, without checking what kind of
                            // node it passes.
                            collectionNodes.Insert(tempindex + 2, currentNode);
                            collectionNodes.RemoveAt(tempindex);
                            currentNode.IsModify = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                if (collectionNodes == null)
                {
                    return null;
                }

                int index = collectionNodes.IndexOf(currentNode);

                collectionNodes.Insert(index + 2, currentNode);
                collectionNodes.RemoveAt(index);
                currentNode.IsModify = true;
            }

            return null;
        }

        /// <summary>
        /// 移动树节点，包括替换和输入change 
        /// </summary>
        /// <param name="deviceTreeNode"></param>
        /// <param name="newParentTreeNode"></param>
        /// <returns></returns>
        public override bool MoveTreeNode(
            TreeNodeBaseViewModel deviceTreeNode,
            TreeNodeBaseViewModel newParentTreeNode)
        {
            //移动的节点不允许
            if (deviceTreeNode == null || !deviceTreeNode.AllowMove)
            {
                ScadaWorkbenchManager.ShowMessage("这个节点不允许移动", "提示");
                return false;
            }

            //目标节点不允许
            if (newParentTreeNode == null || !newParentTreeNode.AllowMoveToThisNode)
            {
                ScadaWorkbenchManager.ShowMessage("不能移动到设备点", "提示");
                return false;
            }

            //目标的目录下存在相同的设备名称时需要重命名
            if (newParentTreeNode.ContainsName(deviceTreeNode.Name))
            {
                if (!ScadaWorkbenchManager.AskQuestion(string.Format("这个节点下已经存在名称为{0}的设备，是否重命名？",deviceTreeNode.Name),"提示"))
                {
                    return false;
                }

                //设置对话框的属性，并显示Dialog
                ReNameView reNameView = new ReNameView(deviceTreeNode, newParentTreeNode);
                ScadaWorkbenchManager.ShowWindow(reNameView.CreateWindowSetting("重命名"));
                if (!reNameView.IsSuccess)
                {
                    return false;
                }
            }

            // The old parent's device grid, plus the save-format path taken before anything
            // changes, is used below to find and rewrite redundancy entries.
            var temp = deviceTreeNode.ParentNode.DataCollection as DeviceDataGridViewModel;
            //记录更改前的path
            var path = RddcConvertHelper.ConvertToSaveFormat(deviceTreeNode.GetFullPathNameToRoot());

            if (temp?.ChildViewModels?.Count > 0)
            {
                //更改设备集合下相关设备
                foreach (var item in temp?.ChildViewModels)
                {
                    // The node is matched to its grid row by Name. The row is deleted from the old
                    // grid, and a new tree node is built from the same DeviceGroup model and added
                    // under the new parent. The device is then added again as a row in the new
                    // parent's grid.
                    if (item.Name == deviceTreeNode.Name)
                    {
                        object m = deviceTreeNode.Model, n = item.Model;
                        temp.DeleteDevice((DeviceViewModel)item, true);
                        // The DeviceGroup constructor is used here, so the new node registers its
                        // menus and rebuilds its DataCollection through LoadModel.
                        var newDeviceTreeNode = new DeviceTreeNodeViewModel(m as DeviceGroup);
                        newParentTreeNode.AddChild(newDeviceTreeNode);
                        var temp1 = newParentTreeNode.DataCollection as DeviceDataGridViewModel;
                        temp1?.AddChild(new DeviceViewModel(temp1, n as BaseDevice));

                        // Computed from the node added under the new parent, so it reflects the
                        // new location.
                        string newpath = RddcConvertHelper.ConvertToSaveFormat(newDeviceTreeNode.GetFullPathNameToRoot());
                        //修改rddc中设备路径
                        foreach (var curNode in RddcConvertHelper.GetTreeInfoDic(RootTreeNode))
                        {
                            // Only exact matches are replaced, unlike the prefix match used on
                            // delete, so only the moved node's own entries change.
                            for (int i = 0; i < curNode.Value.RddcDeviceViewModel.RddcDevices.Count; i++)
                            {
                                if (curNode.Value.RddcDeviceViewModel.RddcDevices[i] == path)
                                {
                                    curNode.Value.RddcDeviceViewModel.RddcDevices[i] = newpath;
                                }
                            }

                            if (curNode.Value.RddcDeviceViewModel.DefaultDevice == path)
                            {
                                curNode.Value.RddcDeviceViewModel.DefaultDevice = newpath;
                            }
                        }
                        break;
                    }
                }
            }
            // Returns true even when no grid row matched the name, in which case this method makes
            // no change to the tree.
            return true;
        }

        /// <summary>
        /// 是否可以执行添加
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteAddDevice()
        {
            // Devices cannot be added to a device node, only to groups.
            if (!IsDevice)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        /// <param name="parameters"></param>
        public virtual object AddDevice(params object[] parameters)
        {
            try
            {
                // Only group nodes get a DeviceGroup grid from LoadModel. On a device node the
                // cast yields null, which is logged and the method returns.
                var deviceDataGridVieModel = DataCollection as DeviceDataGridViewModel;
                if (deviceDataGridVieModel == null)
                {
                    Logger.Warn($"deviceDataGridVieModel is null");
                    return null;
                }

                deviceDataGridVieModel.AddDevice();
            }
            catch (Exception exception)
            {
                Logger.ErrorException(exception);
                ScadaWorkbenchManager.ShowMessage(exception.Message + exception.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// 是否可以执行修改
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteModifyDevice()
        {
            if (!IsDevice)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 修改树节点信息
        /// </summary>
        /// <param name="parameters"></param>
        public virtual object ModifyDevice(params object[] parameters)
        {
            try
            {
                try
                {
                    // A device node's own DataCollection is its tag list, so the editable row is
                    // looked up in the parent's grid by Name. The first matching row is edited.
                    string nameTemp = Name;
                    var cNode = ParentNode as DeviceTreeNodeViewModel;
                    if (cNode?.DataCollection != null)
                    {
                        var dg = cNode?.DataCollection as DeviceDataGridViewModel;
                        if (dg?.ChildViewModels?.Count > 0)
                        {
                            //遍历查找设备
                            foreach (var dev in dg?.ChildViewModels)
                            {
                                var d = dev as DeviceViewModel;
                                if (d.Name == nameTemp)
                                {
                                    dg.EditDevice(dg, d);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The inner handler reports edit failures with their own message. The outer
                    // one only sees errors from outside that block.
                    Logger.Exception(e);
                    ScadaWorkbenchManager.ShowException(e, "编辑设备出现异常！");
                }
            }
            catch (Exception exception)
            {
                Logger.ErrorException(exception);
                ScadaWorkbenchManager.ShowMessage(exception.Message + exception.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// 是否可以执行删除
        /// </summary>
        /// <returns></returns>
        public virtual bool CanExecuteDeleteDevice()
        {
            if (!IsDevice)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 删除树节点
        /// </summary>
        /// <param name="parameters"></param>
        public virtual object DeleteDevice(params object[] parameters)
        {

            try
            {
                try
                {
                    // The device is identified by this node's Name, and the user must confirm
                    // before anything is removed.
                    string nameTemp = Name;
                    if (!ScadaWorkbenchManager.AskQuestion("请确认是否删除设备：" + nameTemp, "提示"))
                    {
                        return null;
                    }
                    var cNode = ParentNode as DeviceTreeNodeViewModel;
                    if (cNode?.DataCollection != null)
                    {
                        var dg = cNode?.DataCollection as DeviceDataGridViewModel;
                        if (dg?.ChildViewModels?.Count > 0)
                        {
                            //遍历查找设备
                            foreach (var dev in dg?.ChildViewModels)
                            {
                                var d = dev as DeviceViewModel;
                                if (d.Name == nameTemp)
                                {
                                    // This node and its tag list are marked Delete before the grid
                                    // removes the row, so their state reflects the deletion.
                                    this.SetSelfAndChildrenState(ObjectStatus.Delete);
                                    if (DataCollection != null)
                                        DataCollection.SetSelfAndChildrenState(ObjectStatus.Delete);
                                    dg.DeleteDevice(d, false);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                    ScadaWorkbenchManager.ShowException(e, "删除出现异常！");
                }
                // Set once the inner block finishes, even when no grid row matched the name.
                IsModify = true;
            }
            catch (Exception exception)
            {
                Logger.ErrorException(exception);
                ScadaWorkbenchManager.ShowMessage(exception.Message + exception.StackTrace);
            }
            return null;

        }

        /// <summary>
        /// Rewrites only the first dot-separated segment, swapping "设备集合" for "IO", so tree paths
        /// and grid paths compare equal. For example, "设备集合.G1.D1" becomes "IO.G1.D1" and "G1.设备集合"
        /// is unchanged.
        /// </summary>
        private string ReplaceName(string str)
        {
            string[] temparr = str.Split('.');
            string temp= temparr[0]?.Replace("设备集合", "IO");
            temparr[0] = temp;

            return string.Join(".", temparr);
        }

        /// <summary>
        /// 加载设备组
        /// </summary>
        public override void LoadModel()
        {
            // A model that is not a DeviceGroup leaves Name and DataCollection untouched.
            var deviceGroup = Model as DeviceGroup;
            if (deviceGroup == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            Name = deviceGroup.Name;
            if (deviceGroup.IsDevice)
            {
                IsDevice = true;
                // A device node shows the tag list of the group's first device, so Devices must
                // hold at least one entry.
                DataCollection = new IOTagListViewModel(this, deviceGroup.Devices[0]);
            }
            else
                DataCollection = new DeviceDataGridViewModel(this, deviceGroup);
        }

        /// <summary>
        /// 保存设备组
        /// </summary>
        public override void SaveModel()
        {
            // Only checks that the model is a DeviceGroup and writes nothing back.
            var deviceGroup = Model as DeviceGroup;
            if (deviceGroup == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
        }

        /// <summary>
        /// 获得节点值
        /// </summary>
        /// <returns></returns>
        public override List<IRefObject> GetValues()
        {
            // A device node uses the base values. A group returns those of its children that
            // implement IRefObject and skips the rest.
            List<IRefObject> values = new List<IRefObject>();
            if (IsDevice)
            {
                return base.GetValues();
            }
            else
            {
                values = this.ChildViewModels.OfType<IRefObject>().ToList();
            }
            return values;
        }
    }
}
