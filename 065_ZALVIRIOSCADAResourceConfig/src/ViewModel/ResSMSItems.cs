/*
 * Provides two view models for editing SMS resources in a grid. SMSResItem is one row over an
 * SMSResource: name, serial config, transfer config and description. SMSResItems is the grid,
 * holding one row per resource in an ObjectCollection. Each row keeps its config objects plus a
 * display string for each, and replaces them through commands that open the serial or transfer
 * config dialogs. The grid sets each row's Parent, and the Name setter uses Parent to reject a
 * name a sibling already has. SaveModel rebuilds the collection from the rows in grid order, and
 * Add creates a row named from a prefix and the next number.
 */
using System;
using System.Text;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Language;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 单条资源
    /// </summary>
    public class SMSResItem : BaseCustomDataGridRow
    {
        public bool TestCompleted { get; set; } = false;


        /// <summary>
        /// 名称
        /// </summary>
        [UICommon.View.CustomDatagridCol(UICommon.View.ColumnType.InputTextBox, "名称", "Name")]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                // A name that is null, empty or already used by a sibling row is dropped and the
                // old name kept. For example, with rows "SMS1" and "SMS2", renaming "SMS2" to
                // "SMS1" leaves it as "SMS2".
                base.Name = IsUnique(value) ? value : base.Name;
            }
        }

        /// <summary>
        /// SaveModel writes this object back to the resource. SerialConfigStr is only its display
        /// text, refreshed whenever the object is replaced.
        /// </summary>
        public SerialConfig SerialConfig { get; set; }

        private string _serialConfigStr;
        [UICommon.View.CustomDatagridCol(UICommon.View.ColumnType.ComboButton, "串口配置", "SerialConfigStr", DataGridColTextDialogEditable = false, ChooseButtonCommand = "SerialCommand", MinWidth = 200, HideDeleteButton = true)]
        public string SerialConfigStr
        {
            get { return _serialConfigStr; }
            set
            {
                if (value != _serialConfigStr)
                {
                    _serialConfigStr = value;
                    OnPropertyChanged("SerialConfigStr");
                    IsModify = true;
                }
            }
        }

        public TransferConfig TransferConfig { get; set; }

        private string _transferConfigStr;
        [UICommon.View.CustomDatagridCol(UICommon.View.ColumnType.ComboButton, "传输配置", "TransferConfigStr", DataGridColTextDialogEditable = false, ChooseButtonCommand = "TransforCommand", MinWidth = 200, HideDeleteButton = true)]
        public string TransferConfigStr
        {
            get { return _transferConfigStr; }
            set
            {
                if (value != _transferConfigStr)
                {
                    _transferConfigStr = value;
                    OnPropertyChanged("TransferConfigStr");
                    IsModify = true;
                }
            }
        }

        /// <summary>
        ///  设备描述
        /// </summary>
        private string _description;
        [UICommon.View.CustomDatagridCol(UICommon.View.ColumnType.InputTextBox, "描述", "Description", MinWidth = 150)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public UICommon.Interfaces.UICommand SerialCommand { get; set; }
        public UICommon.Interfaces.UICommand TransforCommand { get; set; }

        public SMSResItem(SMSResource sMSResource)
        {
            // A null resource is replaced with a new empty SMSResource, so Model and LoadModel
            // always have an object to work on.
            if (sMSResource == null)
            {
                sMSResource = new SMSResource();
            }
            SerialCommand = new UICommon.Interfaces.UICommand(new Common.Command.CustomDelegate.DelegateCommand(Serial), null, null, string.Empty);
            TransforCommand = new UICommon.Interfaces.UICommand(new Common.Command.CustomDelegate.DelegateCommand(Transfor), null, null, string.Empty);

            Model = sMSResource;
            LoadModel();
        }

        private object Transfor(object[] paremeters)
        {
            // Opens the transfer dialog over the current config. Only when the dialog result is
            // true are the dialog's model taken as the new TransferConfig and the display string
            // rebuilt. Otherwise both stay unchanged.
            View.TransferConfigView transferConfig = new View.TransferConfigView(new TransferConfigViewModel(TransferConfig));

            if (UICommon.WindowManage.ScadaWindowManager.ShowWindow(transferConfig.CreatSetting()).Value)
            {
                TransferConfig = transferConfig.TransferConfigViewModel.Model as TransferConfig;
                TransferConfigStr = TransferConfig.GetString();
            }
            return null;
        }

        private object Serial(object[] paremeters)
        {
            // Same flow as Transfor, for the serial config dialog and SerialConfigView.
            View.SerialConfigView serialConfig = new View.SerialConfigView(new SerialConfigViewModel(SerialConfig));

            if (UICommon.WindowManage.ScadaWindowManager.ShowWindow(serialConfig.CreatSetting()).Value)
            {
                SerialConfig = serialConfig.SerialConfigViewModel.Model as SerialConfig;
                SerialConfigStr = SerialConfig.GetString();
            }
            return null;
        }

        public override void LoadModel()
        {
            // No null check is needed here because the constructor always supplies a model. A null
            // config yields a null display string through the ?. operator.
            SMSResource sMSResource = Model as SMSResource;
            SerialConfig = sMSResource.SerialConfig;
            TransferConfig = sMSResource.TransferConfig;

            SerialConfigStr = SerialConfig?.GetString();
            TransferConfigStr = TransferConfig?.GetString();

            // The name goes through the Name setter. During construction this code has not yet set
            // Parent, so IsUnique does no sibling check and only an empty or null name is refused.
            Name = sMSResource.Name;
            Description = sMSResource.Description;
        }

        public override void SaveModel()
        {
            var sms = Model as SMSResource;
            if (sms == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                // The config objects are assigned by reference, so the resource holds the same
                // instances the row edits.
                sms.SerialConfig = SerialConfig;
                sms.TransferConfig = TransferConfig;

                sms.Name = Name;
                sms.Description = Description;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        /// <summary>
        /// 比较指定的名称是否唯一
        /// </summary>
        /// <param name="value">传入参数为null或者空字符串返回false，传入参数没有相同的则返回true，存在相同的则返回false</param>
        /// <returns></returns>
        private bool IsUnique(string value)
        {
            // Returns false for null or empty names. It compares against every child, including
            // this row itself, so assigning a row's current name returns false and the setter
            // simply keeps that same name.
            if (string.IsNullOrEmpty(value)) return false;
            if (this.Parent is SMSResItems smsResItems)
            {
                foreach (BaseViewModel resItem in smsResItems.ChildViewModels)
                {
                    if (resItem.Name == value)
                        return false;
                }
                return true;
            }
            // Without an SMSResItems parent there is nothing to compare against, so any non-empty
            // name is accepted.
            return true;
        }
    }

    /// <summary>
    ///资源
    /// </summary>
    public class SMSResItems : CustomDataGridViewModel
    {
        public SMSResItems(ObjectCollection<SMSResourceGroup, SMSResource> smss)
        {
            Model = smss;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInputButton = true;
            LoadModel();
        }

        public override void LoadModel()
        {
            var contacts = Model as ObjectCollection<SMSResourceGroup, SMSResource>;
            if (contacts == null)
            {
                Logger.Info("Model is Null");
                return;
            }

            //将模型加载到数据绑定的DataGrid中
            if (contacts.Count > 0)
            {
                foreach (var resource in contacts)
                {
                    SMSResItem item = new SMSResItem(resource);
                    // Parent is set only after the row has been built and loaded. As a result,
                    // names loaded from the stored collection are not checked, while later renames
                    // are checked against siblings.
                    item.Parent = this;
                    AddChild(item);
                }
            }
        }

        public override void SaveModel()
        {
            var contacts = Model as ObjectCollection<SMSResourceGroup, SMSResource>;
            if (contacts == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // The collection is cleared and refilled from the rows after each one saves. Rows
            // removed from the grid therefore drop out, the collection takes the grid's order, and
            // children whose model is not an SMSResource are skipped.
            contacts.Clear();
            if (ChildViewModels?.Count > 0)
            {
                foreach (BaseViewModel viewModel in ChildViewModels)
                {
                    viewModel.SaveModel();
                    if (viewModel.Model is SMSResource sms)
                        contacts.Add(sms);
                }
            }
        }

        public override bool Add()
        {
            try
            {
                SMSResItem phoneItemViewModel = Creat();
                if (phoneItemViewModel == null)
                {
                    Logger.Info("新增联系人时,新增的变量为null，不向下执行添加");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 创建短信资源
        /// </summary>
        /// <returns></returns>
        private SMSResItem Creat()
        {
            //获取新名单
            SMSResItem phoneItemViewModel;
            try
            {
                string name = string.Empty;
                // The new name's prefix comes from the selected row's name through SplitName, or
                // is "SMS" when nothing is selected. The number asked for is one more than
                // GetMaxNum returns for that prefix.
                if (SelectedRow != null)
                {
                    SMSResItem tempTransmit = SelectedRow as SMSResItem;
                    SplitName(tempTransmit.Name, out string pName, out long num);
                    name = pName;
                }
                else
                    name = "SMS";
                //获取以指定的前缀字母开头的最大编号
                //获取以指定的前缀字母开头的新名字
                var newName = GetNewName(name, GetMaxNum(name) + 1);
                SMSResource sMSResource = new SMSResource();

                if (SelectedRow != null)
                {
                    SMSResItem temp = SelectedRow as SMSResItem;
                    // The new resource copies the selected row's config references and
                    // description. Both resources refer to the same config objects until either
                    // row replaces one through its dialog.
                    sMSResource.SerialConfig = temp.SerialConfig;
                    sMSResource.TransferConfig = temp.TransferConfig;
                    sMSResource.Description = temp.Description;
                }

                phoneItemViewModel = new SMSResItem(sMSResource);
                // Name is assigned before Parent, so IsUnique accepts it without a sibling check.
                // Uniqueness here depends on the numbered name from GetNewName.
                phoneItemViewModel.Name = newName;
                phoneItemViewModel.Parent = this;
                AddChild(phoneItemViewModel);
            }
            catch (Exception)
            {
                throw;
            }
            return phoneItemViewModel;
        }
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                // Returns false only for a null argument. An argument that is not an SMSResItem is
                // ignored but still reports true.
                if (selectedBaseViewModel == null)
                    return false;
                //获取当前所选中的部件
                SMSResItem phoneItemViewModel = selectedBaseViewModel as SMSResItem;
                if (phoneItemViewModel != null)
                    RemoveChild(phoneItemViewModel, true);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
