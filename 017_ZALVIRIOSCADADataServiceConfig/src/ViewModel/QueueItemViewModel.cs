/*
 * Represents one row of a queue's item grid, mapping a QueueItem to editable columns and back. The
 * message-mode key decides which columns apply. ReadOnly makes the row a producer with a dispatch
 * configuration, WriteOnly makes it a consumer with a dead band, and any other key makes it both;
 * the column that does not apply shows "N/A". LoadModel fills the mode dictionary, routes the
 * model's values through the setters and clones its dispatcher settings into Setting. SaveModel
 * writes the row back, storing the dispatch settings and dead band only for the roles the row has.
 * Commands open the tag browser and the dispatch dialog, and a tag path is refused when a node in
 * the queue tree already uses it.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.DataService.Queue;
using ZALVIRIO.SCADA.DataServiceConfig.View;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Dispatch.View;
using ZALVIRIO.SCADA.UICore.Dispatch.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    /// <summary>
    /// 队列发送和接收项配置视图模型
    /// </summary>
    public class QueueItemViewModel : BaseCustomDataGridRow, IDisposable
    {
        /// <summary>
        /// 父模型
        /// </summary>
        public QueueDataGridViewModel QueueDataGridViewModel { get; set; }

        /// <summary>
        /// 分发器
        /// </summary>
        public DispatcherSetting Setting { get; set; }

        /// <summary>
        /// 选择关联变量命令
        /// </summary>
        public UICommand ChooseLinkTagUICommand { get; set; }

        /// <summary>
        /// 删除关联变量命令
        /// </summary>
        public UICommand DeleteLinkTagUICommand { get; set; }

        /// <summary>
        /// 选择分发配置命令
        /// </summary>
        public UICommand ChooseDispatchConfigUICommand { get; set; }

        /// <summary>
        /// 删除分发配置命令
        /// </summary>
        public UICommand DeleteDispatchConfigUICommand { get; set; }

        /// <summary>
        /// 数据项名称
        /// </summary>
        [CustomDatagridCol(ColumnType.TextCol, "名称", "Name", Order = 0)]
        public override string Name
        {
            get => base.Name;
            set
            {
                // The name is only stored and reported when it differs; unlike the other columns,
                // a rename does not call Modify here.
                if (value != base.Name)
                {
                    base.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 消息模式字典
        /// </summary>
        public Dictionary<string, string> DicRWMode
        {
            get { return _dicRWMode; }
            set
            {
                if (_dicRWMode != value)
                {
                    _dicRWMode = value;
                    OnPropertyChanged("DicRWMode");
                }
            }
        }

        /// <summary>
        /// 消息模式
        /// </summary>
        public string RWModeText
        {
            get
            {
                return _rWModeText;
            }
            set
            {
                if (_rWModeText != value)
                {
                    // An empty text is not stored and does not mark the row modified, but the key
                    // is still re-derived from the text already held.
                    if (value != "")
                    {
                        _rWModeText = value;
                        Modify();
                    }

                    // Maps display text back to its key, for example "Consumer" to "WriteOnly".
                    // Setting RWModeSelectVaue then sets this property again with the same text,
                    // and the equality guard above ends that loop after one round.
                    RWModeSelectVaue = DicRWMode.FirstOrDefault(m => m.Value == _rWModeText).Key;
                    OnPropertyChanged("RWModeText");
                }
            }
        }

        /// <summary>
        /// 消息模式Key
        /// 只包含：ReadOnly，生产者模式
        ///        WriteOnly，消费者模式
        ///        ReadWrite 生产和消费模式
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboBoxCol, "消息模式", "RWModeSelectVaue",
            Order = 1, ComboBoxItemSource = "DicRWMode", ComboBoxTxtDataSource = "RWModeText")]
        public string RWModeSelectVaue
        {
            get
            {
                return this._rWModeSelectValue;
            }
            set
            {
                this._rWModeSelectValue = value;
                // DicRWMode must already hold the key; the indexer throws KeyNotFoundException for
                // anything else, which is why LoadModel fills the dictionary before assigning the
                // mode.
                RWModeText = DicRWMode[_rWModeSelectValue];
                // "ReadOnly" makes the row a producer only and "WriteOnly" a consumer only; every
                // other key, including "ReadWrite", enables both roles.
                if (value == "ReadOnly")
                {
                    //为生产者允许生产方式
                    IsProducer = true;
                    IsConsumer = false;
                }
                else if (value == "WriteOnly")
                {
                    //为消费者，允许消费死区
                    IsConsumer = true;
                    IsProducer = false;
                }
                else
                {
                    //都不监管，允许生产和消费
                    IsProducer = true;
                    IsConsumer = true;
                }

                OnPropertyChanged("RWModeSelectVaue");
                Modify();
            }
        }

        [Reference("关联变量", false)]
        [CustomDatagridCol(ColumnType.ButtonCol, "关联变量", "FullTagPath",
            ChooseButtonCommand = "ChooseLinkTagUICommand", DeleteButtonCommand = "DeleteLinkTagUICommand",
            Order = 2, MinWidth = 200)]
        public string FullTagPath
        {
            get
            {
                return _tagPath;
            }
            set
            {
                // Null or empty input is ignored, so the path cannot be cleared through this
                // setter; DeleteLinkTag clears the field directly instead.
                if (!string.IsNullOrEmpty(value) && _tagPath != value)
                {
                    // A path already used by a node in the queue tree is refused with a message,
                    // and the old path stays.
                    if (this.IsRelation(value))
                    {
                        //关联变量唯一性检测
                        ScadaWorkbenchManager.ShowMessage(string.Format("已关联变量{0}", value), null);
                        return;
                    }
                    else
                    {
                        this._tagPath = value;
                    }

                    Modify();
                    OnPropertyChanged("FullTagPath");
                }
            }
        }

        /// <summary>
        /// 分发配置
        /// </summary>
        [CustomDatagridCol(ColumnType.ButtonCol, "生产方式", "DispatchConfig",
            ChooseButtonCommand = "ChooseDispatchConfigUICommand", DeleteButtonCommand = "DeleteDispatchConfigUICommand",
            Order = 3, MinWidth = 200, IsReadOnlySource = "DispatchConfigReadOnly")]
        public string DispatchConfig
        {
            get { return _dispatchConfig; }
            set
            {
                // Stored without an equality check, so every assignment, including the ones made
                // by IsProducer and the commands, marks the row modified.
                _dispatchConfig = value;
                Modify();
                OnPropertyChanged("DispatchConfig");
            }
        }

        /// <summary>
        /// 消费死区
        /// </summary>
        [CustomDatagridCol(ColumnType.TextCol, "消费死区", "ConsumerDeadBand", Order = 4, isNumberCol = true)]
        public string ConsumerDeadBand
        {
            get { return _consumerDeadBand; }
            set
            {
                // The text must parse as a double of at least 0. "-1" or "abc" is ignored, while
                // "0.5" is stored as typed.
                if (_consumerDeadBand != value && double.TryParse(value, out double val) && val >= 0)
                {
                    _consumerDeadBand = value;
                    Modify();
                    OnPropertyChanged("ConsumerDeadBand");
                }
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.TextCol, "描述", "Description", Order = 5)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    Modify();
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// 是否为生产者
        /// </summary>
        public bool IsProducer
        {
            get { return _isProducer; }
            set
            {
                _isProducer = value;
                if (value)
                {
                    // Becoming a producer with no configuration, or with the "N/A" placeholder,
                    // replaces Setting with a default DispatcherSetting and shows its description.
                    if (string.IsNullOrEmpty(DispatchConfig) || DispatchConfig == NA)
                    {
                        Setting = new DispatcherSetting();
                        DispatchConfig = DispatcherUtil.GetDispatchConfig(Setting);
                    }
                }

                if (!value)
                {
                    // Leaving the producer role puts the "N/A" placeholder in the dispatch column.
                    DispatchConfig = NA;
                    OnPropertyChanged("DispatchConfig");
                }

                OnPropertyChanged("IsProducer");
            }
        }

        /// <summary>
        /// 是否为消费者
        /// </summary>
        public bool IsConsumer
        {
            get { return _isConsumer; }
            set
            {
                _isConsumer = value;
                if (value)
                {
                    // Becoming a consumer with no dead band, or with the placeholder, starts it at
                    // "0".
                    if (string.IsNullOrEmpty(ConsumerDeadBand) || ConsumerDeadBand == NA)
                    {
                        ConsumerDeadBand = "0";
                    }
                }

                if (!value)
                {
                    // The field is written directly because the ConsumerDeadBand setter would
                    // reject "N/A", which does not parse as a number.
                    _consumerDeadBand = NA;
                    OnPropertyChanged("ConsumerDeadBand");
                }

                OnPropertyChanged("IsConsumer");
            }
        }

        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// Placeholder shown in whichever column does not apply to the current message mode.
        /// </summary>
        private string NA { get; set; } = "N/A";

        /// <summary>
        /// The DispatchConfig column's IsReadOnlySource names this property.
        /// </summary>
        public bool DispatchConfigReadOnly { get; set; } = true;

        private Dictionary<string, string> _dicRWMode = new Dictionary<string, string>();
        /// <summary>
        /// Defaults to the producer-only key until LoadModel assigns the model's mode.
        /// </summary>
        private string _rWModeSelectValue = "ReadOnly";
        private string _rWModeText;
        private string _tagPath;
        private string _dispatchConfig;
        private string _consumerDeadBand;
        private string _description;
        private bool _isProducer;
        private bool _isConsumer;

        /// <summary>
        /// 构造带参数QueueItem的工厂
        /// </summary>
        public QueueItemViewModel(QueueItem queueItem, QueueDataGridViewModel parent)
        {
            this.QueueDataGridViewModel = parent;
            Model = queueItem;
            ChooseLinkTagUICommand = new UICommand(new DelegateCommand(ChooseLinkTag));
            DeleteLinkTagUICommand = new UICommand(new DelegateCommand(DeleteLinkTag));
            ChooseDispatchConfigUICommand = new UICommand(new DelegateCommand(ChooseDispatchConfig));
            DeleteDispatchConfigUICommand = new UICommand(new DelegateCommand(DeleteDispatchConfig));
            // The commands are built before LoadModel, so they exist by the time the model's
            // values are loaded.
            LoadModel();
        }

        /// <summary>
        /// 克隆
        /// </summary>
        public QueueItem Clone()
        {
            // An unparsable dead band, such as "N/A" on a producer-only row, becomes 0 in the
            // copy.
            var dou = 0.0;
            double.TryParse(ConsumerDeadBand, out dou);
            var dc = new DispatcherSetting();
            // Setting.Clone is given a new DispatcherSetting, which becomes the copy's
            // DispatcherConfig. The copy carries no FullTagPath.
            this.Setting.Clone(dc);
            var model = new QueueItem
            {
                Name = Name,
                RWModel = RWModeSelectVaue,
                DispatcherConfig = dc,
                ConsumerDeadBand = dou,
                Description = Description
            };
            return model;
        }

        /// <summary>
        /// 更改标记IsModify
        /// </summary>
        private void Modify()
        {
            IsModify = true;
        }

        /// <summary>
        /// 释放对象
        /// </summary>
        public void Dispose()
        {
            // Only the reference to the parent grid is dropped.
            QueueDataGridViewModel = null;
        }

        #region SelectCommand

        /// <summary>
        /// 选择关联变量
        /// </summary>
        public object ChooseLinkTag(params object[] parameters)
        {
            try
            {
                // The browser is limited to ScadaLib and System modules and to numeric variables,
                // and it opens at the current path.
                var path = UICmdContainer.GetInstance().OpenBrowser(
                    new List<ModuleType>() { ModuleType.ScadaLib, ModuleType.System }, FullTagPath,
                    DataLinkView.CurrentProjectPath, valueEnum: ValueEnum.数值);
                // An empty result means nothing was picked, so the current path is kept.
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }

                // Goes through the setter, so the duplicate-tag check still applies to a picked
                // path.
                FullTagPath = path;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }

            return null;
        }

        /// <summary>
        /// 删除关联变量
        /// </summary>
        public object DeleteLinkTag(params object[] parameters)
        {
            // Clears the field directly because the FullTagPath setter ignores empty values.
            _tagPath = "";
            IsModify = true;
            OnPropertyChanged("FullTagPath");
            return null;
        }

        /// <summary>
        /// 选择分发配置
        /// </summary>
        public object ChooseDispatchConfig(params object[] parameters)
        {
            try
            {
                Window win = new DispatchView(new DispatchViewModel(Setting), true);
                win.Title = "生产方式";
                var flag = win.ShowDialog();
                // Only a dialog result of true rebuilds the description from Setting; cancel or
                // close leaves the column unchanged.
                if (flag == true)
                {
                    DispatchConfig = DispatcherUtil.GetDispatchConfig(Setting);
                    Modify();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "出现异常");
            }

            return null;
        }

        /// <summary>
        /// 删除分发配置
        /// </summary>
        public object DeleteDispatchConfig(params object[] parameters)
        {
            if (Setting == null)
            {
                return null;
            }

            // Removing the dispatch configuration resets the pattern to All and rebuilds the
            // column text, rather than clearing Setting.
            Setting.DispatcherPattern = DispatcherPattern.All;
            DispatchConfig = DispatcherUtil.GetDispatchConfig(Setting);
            return null;
        }

        #endregion

        private bool IsRelation(string value)
        {
            // The check runs only when this row's grandparent is a QueueTreeNodeViewModel;
            // otherwise no duplicate check takes place.
            var tree = this.Parent?.Parent as QueueTreeNodeViewModel;
            if (tree == null)
            {
                return false;
            }

            // The search starts from the parent of the tree's root node, so every queue tree node
            // under it is checked.
            var root = tree.RootTreeNode.Parent as QueueTreeNodeViewModel;
            if (RecursionTree(root.ChildViewModels, value))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 递归查找树节点
        /// </summary>
        /// <returns></returns>
        private bool RecursionTree(System.Collections.ObjectModel.ObservableCollection<UICommon.ViewModel.TreeNodeBaseViewModel> childViewModels, string tagPath)
        {
            // Depth-first search: each node is asked whether it already uses the path, then its
            // children are searched, and the first match ends the search with true. A null or
            // empty collection returns false.
            var res = false;
            if (childViewModels != null && childViewModels.Count > 0)
            {
                foreach (var item in childViewModels)
                {
                    var viewModel = item as QueueTreeNodeViewModel;
                    var exist = viewModel.ExistUseSameTagPath(tagPath);
                    if (exist)
                    {
                        res = true;
                        break;
                    }

                    // 递归调用自身
                    if (viewModel.ChildViewModels?.Count > 0)
                    {
                        var isRelation = RecursionTree(viewModel.ChildViewModels, tagPath);
                        if (isRelation)
                        {
                            res = true;
                            break;
                        }
                    }
                }
            }

            return res;
        }

        protected override bool CheckNameValid(string name)
        {
            // A name the parent grid already contains is reported as invalid.
            if (QueueDataGridViewModel.ContainsName(name))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 加载Model
        /// </summary>
        public override void LoadModel()
        {
            // Without a QueueItem model, the method logs a trace entry and leaves the row
            // unchanged.
            if (!(Model is QueueItem model))
            {
                Logger.Trace("Model is Null");
                return;
            }

            // Maps each mode key to its display text; it must be filled before RWModeSelectVaue is
            // assigned below.
            DicRWMode = new Dictionary<string, string>
            {
                {"ReadOnly", "Producer"},
                {"WriteOnly", "Consumer"},
                {"ReadWrite", "All"}
            };
            Name = model.Name;
            FullTagPath = model.FullTagPath;
            // Assigning the mode can trigger IsProducer, which may create a default Setting. That
            // Setting is replaced just below by a clone of the model's configuration, and the
            // description is then rebuilt from it.
            RWModeSelectVaue = model.RWModel;
            Setting = new DispatcherSetting();
            model.DispatcherConfig.Clone(Setting);
            if (IsProducer)
            {
                DispatchConfig = DispatcherUtil.GetDispatchConfig(Setting);
            }

            if (IsConsumer)
            {
                // The dead band is only loaded for consumer rows; producer-only rows keep the
                // "N/A" placeholder.
                ConsumerDeadBand = model.ConsumerDeadBand.ToString();
            }

            Description = model.Description;
        }

        /// <summary>
        /// 保存Model
        /// </summary>
        public override void SaveModel()
        {
            if (!(base.Model is QueueItem model))
            {
                Logger.Trace("Model is Null");
                return;
            }

            // A dead band that does not parse becomes 0, but it is only written for consumer rows.
            double.TryParse(ConsumerDeadBand, out var db);
            model.Name = Name;
            model.RWModel = RWModeSelectVaue;
            model.FullTagPath = FullTagPath;
            if (IsProducer)
            {
                // The row's own Setting object is assigned to the model, not a copy.
                model.DispatcherConfig = this.Setting;
            }

            if (IsConsumer)
            {
                model.ConsumerDeadBand = db;
            }

            model.Description = Description;
        }
    }
}
