/*
 * Configuration view models for the HDA data-aggregation editor, built as grid view models whose
 * rows wrap model objects. AggregationsViewModel loads the DataAggregation collection into
 * AggregationViewModel rows and builds a retention-policy child grid. On save it rebuilds both
 * collections from those rows, stamps every aggregation with the shared source and destination
 * database configs, starts an AggregationsWorker in a background task and saves the HDAServer.
 * AggregationViewModel edits one aggregation and opens a query-rule dialog once both database
 * configs are set. ExtionItemsViewModel runs the same load and rebuild cycle for an extension item
 * group, ConditionViewModel wraps a script string, and DataTypeHelper maps tag class names to data
 * types.
 */
using DataHelperZALVIRIO = ZALVIRIO.SCADA.DataHelper;
using ZALVIRIO.SCADA.HDAConfig.View;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.HDA.Manager;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICore.View.ViewModel;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using ZALVIRIO.SCADA.HDA.Model;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Collection;

namespace  ZALVIRIO.SCADA.HDAConfig.ViewModel
{


    /// <summary>
    /// Grid of aggregation rows over the Model collection. Its two database config properties are
    /// shared by every row and copied into each aggregation's query rule on save.
    /// </summary>
    public class AggregationsViewModel : CustomDataGridViewModel
    {
        public HDAServer HDAServer { set; get; }
        public RPItemsViewModel RPItemsViewModel { get; set; }

        public DatabaseConfigViewModel DatabaseConfigViewModel { get; set; }

        private DatabaseConfig _databaseConfig;

        /// <summary>
        /// Lazily created on first read, so the getter never returns null; after a null assignment,
        /// the next read creates a fresh empty DatabaseConfig. LoadModel passes this config to
        /// RPItemsViewModel, and rows read it when opening the query-rule dialog.
        /// </summary>
        public DatabaseConfig DatabaseConfig
        {
            get { return _databaseConfig ?? (_databaseConfig = new DatabaseConfig()); }
            set { _databaseConfig = value; }
        }
        private DatabaseConfig _desDatabaseConfig;

        /// <summary>
        /// Destination counterpart of DatabaseConfig, with the same lazy creation; SaveModel and
        /// OpenDispatchBrowser copy it into each rule's DesDbConfig.
        /// </summary>
        public DatabaseConfig DesDatabaseConfig
        {
            get { return _desDatabaseConfig ?? (_desDatabaseConfig = new DatabaseConfig()); }
            set { _desDatabaseConfig = value; }
        }
        /// <summary>
        /// Cleared and refilled in SaveModel from the models of RPItemsViewModel's rows.
        /// </summary>
        public ObjectCollection<DataAggregationSource, RPConfig> RetentionPolicyConfigs { get; set; }
        /// <summary>
        /// Takes the aggregations, the retention policies and both database configs from the
        /// server's own DataAggregationSource. DatabaseConfig must be assigned before LoadModel
        /// runs, because LoadModel hands it to the new RPItemsViewModel.
        /// </summary>
        public AggregationsViewModel(HDAServer hdaServer)
        {
            NewTagName = "Aggregation";
            HDAServer = hdaServer;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolClearButton = true;
            // Model is the collection held by the server config itself, so the Clear and refill in
            // SaveModel act on it directly.
            Model = hdaServer.HDAConfig.DataAggregationSource.DataAggregations;
            this.RetentionPolicyConfigs = hdaServer.HDAConfig.DataAggregationSource.RetentionPolicyConfigs;
            this.DatabaseConfig = hdaServer.HDAConfig.DataAggregationSource.SourceConfig;
            this.DesDatabaseConfig = hdaServer.HDAConfig.DataAggregationSource.DestinationConfig;
            LoadModel();
        }

        /// <summary>
        /// Reads the aggregations and retention policies from the given source, but the database
        /// configs from the server's source. HDAServer is not assigned here, so unless a caller
        /// sets it, SaveModel returns before writing the configs back and calling HDAServer.Save.
        /// </summary>
        public AggregationsViewModel(DataAggregationSource dataAggregation, HDAServer hdaServer)
        {
            NewTagName = "Aggregation";
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolClearButton = true;
            Model = dataAggregation.DataAggregations;
            this.RetentionPolicyConfigs = dataAggregation.RetentionPolicyConfigs;
            this.DatabaseConfig = hdaServer.HDAConfig.DataAggregationSource.SourceConfig;
            this.DesDatabaseConfig = hdaServer.HDAConfig.DataAggregationSource.DestinationConfig;
            LoadModel();
        }
        /// <summary>
        /// 加载模型
        /// </summary>
        public override void LoadModel()
        {
            // Model must be an ObjectCollection of DataAggregation; a null cast result makes the
            // loop below throw.
            var aggregations = Model as ObjectCollection<DataAggregationSource, DataAggregation>;
            // A new retention-policy grid is built on each load, bound to the current source
            // config.
            RPItemsViewModel = new RPItemsViewModel(this.DatabaseConfig);
            foreach (var aggregation in aggregations)
            {
                var ds = new AggregationViewModel(this, aggregation);
                // Child renames are forwarded through ItemNameChange, so listeners need to
                // subscribe only to this grid.
                ds.NameChanged += NameChange;
                AddChild(ds);
            }
            this.RPItemsViewModel.ItemNameChange += this.ChangeRpName;
        }

        private void NameChange(object sender, NameChangedEventArgs e)
        {
            ItemNameChange?.Invoke(sender, e);
        }

        /// <summary>
        /// Raised with the renamed child row as sender and its NameChangedEventArgs.
        /// </summary>
        public event System.EventHandler ItemNameChange;

        private void ChangeRpName(object sender, EventArgs e)
        {
        }

        public override bool Add()
        {
            try
            {
                bool ret = true;
                // The selected row seeds the new name. No selection passes null, and a selected
                // row of another type makes the cast throw InvalidCastException.
                AggregationViewModel tagVariable = this.CreateTagVariable((AggregationViewModel)this.SelectedRow);
                if (null == tagVariable)
                {
                    Logger.Info("新增变量时,新增的变量为null，不向下执行添加");
                    return ret = false;
                }

                AddChild(tagVariable);

                return ret;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds a row with a unique name. With no selection, numbering starts from NewTagName,
        /// giving "Aggregation1", or "Aggregation2" if that is taken. Otherwise the stem from
        /// GetIOTagFrontName of the selected name is numbered from GetMaxNum(stem) + 1.
        /// </summary>
        private AggregationViewModel CreateTagVariable(AggregationViewModel aggregationViewModel)
        {
            AggregationViewModel tagVariable;
            try
            {
                string name = string.Empty;
                if (null == aggregationViewModel)
                {
                    name = this.NewUserName(this.NewTagName, 1);
                }
                else
                {
                    string ff_name = this.GetIOTagFrontName(aggregationViewModel.Name);
                    name = this.NewUserName(ff_name, this.GetMaxNum(ff_name) + 1);
                }
                DataAggregation dataAggregation = new DataAggregation() { Name = name };
                tagVariable = new AggregationViewModel(this, dataAggregation);
                AddChild(tagVariable);
            }
            catch (Exception)
            {
                throw;
            }

            return tagVariable;
        }

        /// <summary>
        /// Appends num to the stem and recurses with num + 1 until VerifyName accepts the result.
        /// With rows "Aggregation1" and "Aggregation2", a call with ("Aggregation", 1) returns
        /// "Aggregation3". A null or blank stem is swapped for NewTagName in each call, because the
        /// recursion passes on the original argument.
        /// </summary>
        public string NewUserName(string name, long num)
        {
            string oldName = name;
            if (null == name || name.Trim() == "")
            {
                name = this.NewTagName;
            }
            try
            {
                name = string.Format("{0}{1}", name, (num.ToString().Trim()));
                if (!VerifyName(name))
                {
                    name = this.NewUserName(oldName, num + 1);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return name;
        }
        /// <summary>
        /// Accepts a name only if it is non-empty and differs from every current child's Name; the
        /// comparison is exact and case-sensitive.
        /// </summary>
        private bool VerifyName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (BaseViewModel oldVariable in this.ChildViewModels)
            {
                if (oldVariable.Name == name)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 保存模型
        /// </summary>
        public override void SaveModel()
        {
            // Both dictionaries are keyed by name for the worker. When names repeat, the first
            // entry stays in the dictionary, while every item still goes into the collection.
            var dataAggregationDic = new Dictionary<string, DataAggregation>();
            var rPConfigDic = new Dictionary<string, RPConfig>();
            var aggregations = Model as ObjectCollection<DataAggregationSource, DataAggregation>;
            if (null == aggregations)
            {
                Logger.Warn("Model is Null");
                return;
            }

            // The model collection is cleared and rebuilt from the rows, so removed rows drop out
            // and the order follows the grid.
            aggregations.Clear();
            if (ChildViewModels?.Count > 0)
            {
                foreach (BaseViewModel viewModel in ChildViewModels)
                {
                    // Each row writes its edits into its own model before that model is collected.
                    viewModel.SaveModel();

                    DataAggregation device = viewModel.Model as DataAggregation;

                    // Every aggregation gets the grid's shared source and destination configs,
                    // overwriting any values it held before.
                    device.QueryRuleConfig.SrcDbConfig = DatabaseConfig;
                    device.QueryRuleConfig.DesDbConfig = DesDatabaseConfig;

                    if (device != null)
                    {
                        aggregations.Add(device);
                        if (!dataAggregationDic.ContainsKey(device.Name))
                        {
                            dataAggregationDic.Add(device.Name, device);
                        }
                    }
                }
            }

            // Retention policies are rebuilt the same way from RPItemsViewModel's rows.
            this.RetentionPolicyConfigs.Clear();
            foreach (BaseViewModel viewModel in this.RPItemsViewModel.ChildViewModels)
            {
                viewModel.SaveModel();

                var rPConfig = viewModel.Model as RPConfig;

                if (rPConfig != null)
                {
                    this.RetentionPolicyConfigs.Add(rPConfig);

                    if (!rPConfigDic.ContainsKey(rPConfig.Name))
                    {
                        rPConfigDic.Add(rPConfig.Name, rPConfig);
                    }
                }
            }

            // The returned task is not awaited. The worker runs with both dictionaries while
            // SaveModel goes on to clear IsModify and save the server.
            CreateAggregationAsync(rPConfigDic, dataAggregationDic);

            IsModify = false;
            // With no server, config or aggregation source there is nothing to persist into, so
            // the method ends after the in-memory rebuild.
            if (HDAServer?.HDAConfig == null || HDAServer?.HDAConfig?.DataAggregationSource == null
                || HDAServer?.HDAConfig?.DataAggregationSource == null)
            {
                return;
            }

            // The shared configs are written back to the server's source before HDAServer.Save
            // persists it.
            HDAServer.HDAConfig.DataAggregationSource.SourceConfig = this.DatabaseConfig;
            HDAServer.HDAConfig.DataAggregationSource.DestinationConfig = this.DesDatabaseConfig;
            HDAServer.Save();
        }

        /// <summary>
        /// Runs AggregationsWorker inside a task started by Task.Factory.StartNew. Any exception
        /// the worker throws is captured in the returned task rather than raised here.
        /// </summary>
        private Task CreateAggregationAsync(Dictionary<string, RPConfig> rPConfig_dic, Dictionary<string, DataAggregation> dataAggregation_dic)
        {
            return Task.Factory.StartNew(() =>
            {
                AggregationsWorker aggregationsWorker = new AggregationsWorker(rPConfig_dic, dataAggregation_dic);
                aggregationsWorker.CreateAggregation(dataAggregation_dic);
            });
        }

        /// <summary>
        /// 移除选中的行
        /// </summary>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool ret = true;
                // A null selection returns false instead of throwing. Otherwise the row is passed
                // to RemoveChild with true, and the method returns true.
                if (null == selectedBaseViewModel)
                {
                    return ret = false;
                }

                RemoveChild(selectedBaseViewModel, true);
                return ret;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 清空变量
        /// </summary>
        public override bool Clear()
        {
            try
            {
                // Reports success whenever ClearChilds returns; the catch only rethrows, so
                // exceptions reach the caller unchanged.
                ClearChilds();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

    }


    /// <summary>
    /// Wraps a condition string as an editable Script property.
    /// </summary>
    public class ConditionViewModel : BaseViewModel
    {
        private string _Script;

        /// <summary>
        /// The string is kept as Model and copied into Script by LoadModel.
        /// </summary>
        public ConditionViewModel(string condition)
        {
            this.Model = condition;
            LoadModel();
        }

        public override void LoadModel()
        {
            string condition = this.Model as string;
            this.Script = condition;
        }

        public override void SaveModel()
        {

        }

        public void Save()
        {
            this.SaveModel();
        }

        public string Script
        {
            get
            {
                return _Script;
            }

            set
            {
                // PropertyChanged is raised only when the value actually changes, so assigning the
                // same text raises nothing.
                if (_Script != value)
                {
                    _Script = value;
                    OnPropertyChanged("Script");
                }
            }
        }
    }

    /// <summary>
    /// Static lookups from tag class names to IOCore tag data types.
    /// </summary>
    public class DataTypeHelper
    {
        /// <summary>
        /// 通过类型名称获取IO变量数据类型
        /// </summary>
        public static ZALVIRIO.SCADA.IOCore.Tag.DataType GetIOTagDataTypeFromClassType(string classType)
        {
            ZALVIRIO.SCADA.IOCore.Tag.DataType ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Long;
            // Input is trimmed before matching, so " FloatIOTag " gives Float. Matching is exact
            // and case-sensitive, and any unmatched name gives Long. A null argument throws
            // NullReferenceException at Trim.
            switch (classType.Trim())
            {
                case "BoolIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Bool;
                    break;
                case "StringIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.String;
                    break;
                case "ULongIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.ULong;
                    break;
                case "LongIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Long;
                    break;
                case "DoubleIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Double;
                    break;
                case "SByteIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.SByte;
                    break;
                case "ByteIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Byte;
                    break;
                case "Int16IOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Int16;
                    break;
                case "UInt16IOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.UInt16;
                    break;
                case "Int32IOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Int32;
                    break;
                case "UInt32IOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.UInt32;
                    break;
                case "FloatIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Float;
                    break;
                case "DateTimeIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.DateTime;
                    break;
                case "DynamicIOTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Dynamic;
                    break;
                default:
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Long;
                    break;
            }
            return ret;
        }
        /// <summary>
        /// 通过类型名称获取拓展域变量数据类型
        /// </summary>
        public static ZALVIRIO.SCADA.IOCore.Tag.DataType GetTagDataTypeFromClassType(string classType)
        {
            ZALVIRIO.SCADA.IOCore.Tag.DataType ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Long;
            // Same table without the "IO" infix. "FloatTag" gives Float here, while
            // GetIOTagDataTypeFromClassType would return the default Long for it.
            switch (classType.Trim())
            {
                case "BoolTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Bool;
                    break;
                case "StringTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.String;
                    break;
                case "ULongTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.ULong;
                    break;
                case "LongTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Long;
                    break;
                case "DoubleTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Double;
                    break;
                case "SByteTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.SByte;
                    break;
                case "ByteTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Byte;
                    break;
                case "Int16Tag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Int16;
                    break;
                case "UInt16Tag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.UInt16;
                    break;
                case "Int32Tag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Int32;
                    break;
                case "UInt32Tag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.UInt32;
                    break;
                case "FloatTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Float;
                    break;
                case "DateTimeTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.DateTime;
                    break;
                case "DynamicTag":
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Dynamic;
                    break;
                default:
                    ret = ZALVIRIO.SCADA.IOCore.Tag.DataType.Long;
                    break;
            }
            return ret;
        }
    }

    /// <summary>
    /// Grid of extension items over an ExtionItemGroup, with the same naming and add/remove rules
    /// as AggregationsViewModel. Its SaveModel neither starts a worker nor saves the server.
    /// </summary>
    public class ExtionItemsViewModel : CustomDataGridViewModel
    {

        private HDAServer HDAServer { set; get; }

        private DatabaseConfig _databaseConfig;

        /// <summary>
        /// Lazily created on first read like AggregationsViewModel.DatabaseConfig;
        /// LoadDatabaseConfig replaces it during load.
        /// </summary>
        public DatabaseConfig DatabaseConfig
        {
            get { return _databaseConfig ?? (_databaseConfig = new DatabaseConfig()); }
            set { _databaseConfig = value; }
        }
        public DatabaseConfigViewModel DatabaseConfigViewModel { get; set; }
        /// <summary>
        /// Unlike AggregationsViewModel, the database config is not passed in; LoadModel looks it
        /// up.
        /// </summary>
        public ExtionItemsViewModel(ZALVIRIO.SCADA.HDA.ExtensionData.ExtionItemGroup extionItemGroup)
        {
            NewTagName = "ExtendeDomain";

            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolClearButton = true;
            Model = extionItemGroup;

            LoadModel();
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        public override void LoadModel()
        {
            var extionItemGroup = this.Model as ZALVIRIO.SCADA.HDA.ExtensionData.ExtionItemGroup;

            // Model must be an ExtionItemGroup. Each item becomes a row whose renames are
            // forwarded through ItemNameChange.
            foreach (var extionItem in extionItemGroup.ExtionItems)
            {
                ExtionItemViewModel viewModel = new ExtionItemViewModel(this, extionItem);
                viewModel.NameChanged += NameChange;
                AddChild(viewModel);
            }

            // Runs after the rows exist and fills DatabaseConfig.
            LoadDatabaseConfig();
        }

        readonly string ExtionAccessName = "ExtionAccess";
        /// <summary>
        /// Looks up the "HDA" plug-in of the current server host's project and asks HDAConfigHelper
        /// for the config registered under ExtionAccessName. When none comes back, a config from
        /// CreateNewDatabaseConfigWithInfluxDb is used. Any exception is logged at Info level and
        /// leaves DatabaseConfig as it was.
        /// </summary>
        private void LoadDatabaseConfig()
        {
            try
            {
                var hda = ServerHostManager.GetServerHost().Project.PlugIns["HDA"] as HDAServer;
                HDAConfigHelper.TryGetDatabaseConfig(hda, ExtionAccessName, out DatabaseConfig item);
                DatabaseConfig = item ?? DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb();
            }
            catch (Exception ex)
            {
                Logger.Info(ex.Message);
            }
        }

        private void NameChange(object sender, NameChangedEventArgs e)
        {
            ItemNameChange?.Invoke(sender, e);
        }

        public event System.EventHandler ItemNameChange;

        public override bool Add()
        {
            try
            {
                bool ret = true;
                // As in AggregationsViewModel.Add, the selected row seeds the name; a row of
                // another type makes the cast throw.
                ExtionItemViewModel tagVariable = this.CreateTagVariable((ExtionItemViewModel)this.SelectedRow);
                if (null == tagVariable)
                {
                    Logger.Info("新增变量时,新增的变量为null，不向下执行添加");
                    return ret = false;
                }

                AddChild(tagVariable);

                return ret;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same naming scheme as the aggregation grid, so with no selection the first name is
        /// "ExtendeDomain1", or the next free number.
        /// </summary>
        private ExtionItemViewModel CreateTagVariable(ExtionItemViewModel viewModel)
        {
            ExtionItemViewModel tagVariable;
            try
            {
                string name = string.Empty;
                if (null == viewModel)
                {
                    name = this.NewUserName(this.NewTagName, 1);
                }
                else
                {
                    string ff_name = this.GetIOTagFrontName(viewModel.Name);
                    name = this.NewUserName(ff_name, this.GetMaxNum(ff_name) + 1);
                }
                ZALVIRIO.SCADA.HDA.ExtensionData.ExtionItem extionItem = new ZALVIRIO.SCADA.HDA.ExtensionData.ExtionItem() { Name = name };
                tagVariable = new ExtionItemViewModel(this, extionItem);
                AddChild(tagVariable);
            }
            catch (Exception)
            {
                throw;
            }
            return tagVariable;
        }

        /// <summary>
        /// Same recursive numbering as AggregationsViewModel.NewUserName: a blank stem falls back
        /// to NewTagName, and num rises until the name is unused.
        /// </summary>
        public string NewUserName(string name, long num)
        {
            string oldName = name;
            if (null == name || name.Trim() == "")
            {
                name = this.NewTagName;
            }
            try
            {
                name = string.Format("{0}{1}", name, (num.ToString().Trim()));
                if (!VerifyName(name))
                {
                    name = this.NewUserName(oldName, num + 1);
                }
            }
            catch (Exception)
            {
                throw;
            }

            return name;
        }
        private bool VerifyName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (BaseViewModel oldVariable in this.ChildViewModels)
            {
                if (oldVariable.Name == name)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 保存模型
        /// </summary>
        public override void SaveModel()
        {
            var devices = Model as ZALVIRIO.SCADA.HDA.ExtensionData.ExtionItemGroup;

            if (null == devices)
            {
                Logger.Warn("Model is Null");
                return;
            }

            // Both the group and its ExtionItems list are cleared, then the list is refilled from
            // the rows in grid order.
            devices.Clear();
            devices.ExtionItems.Clear();

            if (ChildViewModels?.Count > 0)
            {
                foreach (BaseViewModel viewModel in ChildViewModels)
                {
                    // Each row writes its edits into its own model before that model is collected.
                    viewModel.SaveModel();

                    var device = viewModel.Model as ZALVIRIO.SCADA.HDA.ExtensionData.ExtionItem;

                    if (device != null)
                    {
                        devices.ExtionItems.Add(device);
                    }
                }
            }
        }

        /// <summary>
        /// 移除选中的行
        /// </summary>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool ret = true;
                if (null == selectedBaseViewModel)
                {
                    return ret = false;
                }

                RemoveChild(selectedBaseViewModel, true);
                return ret;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 清空变量
        /// </summary>
        public override bool Clear()
        {
            try
            {
                ClearChilds();
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void SelectRowChanged(BaseViewModel baseViewModel)
        {
            // A row of another type throws InvalidCastException, and a null argument throws at
            // GetTags. GetTags and GetDeviceFullName run on the newly selected row before the base
            // handling.
            var extionItemView = (ExtionItemViewModel)baseViewModel;
            extionItemView.GetTags();
            extionItemView.GetDeviceFullName();

            base.SelectRowChanged(baseViewModel);
        }
    }

    /// <summary>
    /// Grid row editing one DataAggregation: a name, a read-only query-rule summary with choose and
    /// delete buttons, and a description.
    /// </summary>
    public class AggregationViewModel : BaseCustomDataGridRow, IDisposable
    {
        #region 命令
        /// <summary>
        /// Bound by name through ChooseButtonCommand and DeleteButtonCommand in the QueryRule
        /// column attribute. Renaming these properties without updating the attribute disconnects
        /// the buttons.
        /// </summary>
        public UICommand AddOrUpdateCqCommand { get; set; }
        public UICommand DeletCqConfigCommand { get; set; }
        #endregion

        #region properties
        public DataAggregation Setting { get; set; }

        /// <summary>
        /// Working reference to the rule; SaveModel writes it back to the model.
        /// </summary>
        public QueryRuleConfig QueryRuleConfig { get; set; }

        public List<AggregationStuff> AggreStuffs { get; set; }


        private Dictionary<byte, string> _dictTimeUnit_Str = EnumHelper.ConvertEnumToDictionary<DataHelperZALVIRIO.AggregateTimeUnit, byte, string>(null);

        #endregion

        [CustomDatagridColAttribute(SCADA.UICommon.View.ColumnType.TextColumn, "名称", "Name", Order = 0, MaxWidth = 200)]
        public override string Name
        {
            get { return base.Name; }
            // Unlike QueryRule and Description, a name change does not call Modify.
            set
            {
                if (value != base.Name)
                {
                    base.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }
        private string _queryRule;

        /// <summary>
        /// The column text cannot be edited. Its value is the summary from GetQueryRule and changes
        /// only through the two commands.
        /// </summary>
        [CustomDatagridColAttribute(SCADA.UICommon.View.ColumnType.TextDialogColumn, "聚合规则", "QueryRule", DataGridColTextDialogEditable = false, ChooseButtonCommand = "AddOrUpdateCqCommand", DeleteButtonCommand = "DeletCqConfigCommand", Order = 1, MinWidth = 180, MaxWidth = 300)]
        public string QueryRule
        {
            get { return _queryRule; }
            set
            {
                if (value != _queryRule)
                {
                    _queryRule = value;
                    Modify();
                    OnPropertyChanged("QueryRule");
                }
            }
        }
        private string _description;

        [CustomDatagridColAttribute(SCADA.UICommon.View.ColumnType.TextColumn, "描述", "Description", Order = 2, MinWidth = 300)]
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

        private void Modify()
        {
            IsModify = true;
        }
        /// <summary>
        /// Parent must be an AggregationsViewModel, because OpenDispatchBrowser reads the database
        /// configs from it.
        /// </summary>
        public AggregationViewModel(AggregationsViewModel parent, DataAggregation dataAggregation)
        {
            this.Parent = parent;
            this.Model = dataAggregation;
            this.AddOrUpdateCqCommand = new UICommand(OpenDispatchBrowser, null, null);
            this.DeletCqConfigCommand = new UICommand(DeleteCqConfig, null, null);
            LoadModel();
        }

        /// <summary>
        /// The copy keeps Name and Description from the row but gets a fresh QueryRuleConfig, so
        /// the rule itself is not carried over.
        /// </summary>
        public DataAggregation Clone()
        {
            var device = Model as DataAggregation;
            DataAggregation clon_d = new DataAggregation() { Name = this.Name, QueryRuleConfig = new QueryRuleConfig(), Description = this.Description };
            return clon_d;
        }

        /// <summary>
        /// Resets the rule to a fresh QueryRuleConfig and empties the summary; the summary setter
        /// marks the row modified if it had text. The new config's Name is set on the next
        /// SaveModel or dialog open.
        /// </summary>
        private object DeleteCqConfig(params object[] paremeters)
        {
            this.QueryRuleConfig = new QueryRuleConfig();
            this.QueryRule = string.Empty;
            return null;
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        public override void LoadModel()
        {
            var device = Model as DataAggregation;
            if (null == device)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                Name = device.Name;
                // The row shares the model's QueryRuleConfig object rather than a copy and stamps
                // it with the row's name. If the config is null, the exception is logged and the
                // remaining assignments are skipped.
                QueryRuleConfig = device.QueryRuleConfig;
                QueryRuleConfig.Name = this.Name;
                QueryRule = this.GetQueryRule(this.QueryRuleConfig);
                Description = device.Description;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            // Reset after the setters above, because QueryRule and Description call Modify while
            // loading.
            IsModify = false;
        }
        /// <summary>
        /// 保存模型
        /// </summary>
        public override void SaveModel()
        {
            var device = Model as DataAggregation;
            if (null == device)
            {
                Logger.Info("Model is Null");
                return;
            }

            try
            {
                // Keeps the rule's Name in step with the row name, because the Name setter does
                // not update it.
                QueryRuleConfig.Name = Name;
                device.Name = Name;
                device.QueryRuleConfig = this.QueryRuleConfig;
                device.Description = Description;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        private object OpenDispatchBrowser(params object[] paremeters)
        {
            // The rule is stamped with the current name and the parent's configs before the
            // checks. These assignments remain even if the dialog is never shown or is cancelled.
            QueryRuleConfig.Name = this.Name;
            QueryRuleConfig.SrcDbConfig = (this.Parent as AggregationsViewModel).DatabaseConfig;
            QueryRuleConfig.DesDbConfig = (this.Parent as AggregationsViewModel).DesDatabaseConfig;

            // Both configs must have a non-null Config; otherwise a message is shown and no dialog
            // opens.
            if (QueryRuleConfig?.SrcDbConfig?.Config == null)
            {
                ScadaWorkbenchManager.ShowMessage("请先配置源数据库!", null);
                return null;
            }
            if (QueryRuleConfig?.DesDbConfig?.Config == null)
            {
                ScadaWorkbenchManager.ShowMessage("请先配置目标数据库!", null);
                return null;
            }
            QueryRuleViewModel queryRuleViewModel = new QueryRuleViewModel(QueryRuleConfig);
            QueryRuleConfigView view = new QueryRuleConfigView(queryRuleViewModel);
            var winSetting = view.CreatSetting();
            var ret = ScadaWorkbenchManager.ShowWindow(winSetting);
            // Only a true result takes the dialog's model back, marks the row modified and
            // refreshes the summary. False or null leave the rule as it was.
            if (ret == true)
            {
                QueryRuleConfig = queryRuleViewModel.Model as QueryRuleConfig;
                Modify();
                QueryRule = this.GetQueryRule(this.QueryRuleConfig);
            }
            return null;
        }

        /// <summary>
        /// Joins the non-blank source measurement, destination measurement, aggregate functions and
        /// tags, in that order, each followed by ";". For example, "cpu", "cpu_1h", "mean" and
        /// blank tags give "cpu;cpu_1h;mean;". Blank fields leave no empty slot, so a position in
        /// the string does not identify a field. A null config throws.
        /// </summary>
        public string GetQueryRule(QueryRuleConfig config)
        {
            string query_rule = string.Empty;

            if (!string.IsNullOrWhiteSpace(config.SourceMearsuremnt))
            {
                query_rule = query_rule + config.SourceMearsuremnt + ";";
            }
            if (!string.IsNullOrWhiteSpace(config.DestinationMearsuremnt))
            {
                query_rule = query_rule + config.DestinationMearsuremnt + ";";
            }
            if (!string.IsNullOrWhiteSpace(config.AggregateFuns))
            {
                query_rule = query_rule + config.AggregateFuns + ";";
            }
            if (!string.IsNullOrWhiteSpace(config.Tags))
            {
                query_rule = query_rule + config.Tags + ";";
            }

            return query_rule;
        }
    }
}
