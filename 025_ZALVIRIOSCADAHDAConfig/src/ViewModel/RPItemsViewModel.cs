/*
 * Manages InfluxDB retention policies for one chosen database as grid rows. Construction runs
 * LoadModel, which reads the database list and sets DbName to the first entry. Setting DbName
 * fetches that database's policies and rebuilds the child rows. Add, Remove and Alter open dialogs
 * or call the server, then re-fetch through GetRps so the grid mirrors the server, and each resets
 * IsModify in its finally block. Every server call builds a new InfluxDbClient from
 * _databaseConfig, and only when its Config is an InfluxDbConnectionConfig; otherwise the call
 * does nothing and returns false or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA.Model;
using ZALVIRIO.SCADA.InfluxDB;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.HDAConfig.View;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class RPItemsViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// Backing list for DbList, created lazily by its getter so it is never null when read.
        /// </summary>
        private List<string> _DbList;
        /// <summary>
        /// Source of the connection settings for every server call made by this view model.
        /// </summary>
        private DatabaseConfig _databaseConfig;
        public event EventHandler ItemNameChange;
        public override bool IsModify { get; set; }

        protected override bool IsModelMap { set; get; } = true;

        /// <summary>
        /// Database whose policies are shown; assign it through DbName so the grid reloads.
        /// </summary>
        private string _dbName;

        #region
               
        /// <summary>
        /// Hides most of the standard toolbar buttons and adds a "修改" (alter) command bound to
        /// AlterRp. LoadModel runs last because it sets DbName, which triggers the first policy
        /// fetch.
        /// </summary>
        public RPItemsViewModel(DatabaseConfig databaseConfig)
        {
           
            _databaseConfig = databaseConfig;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolClearButton = false;
            HiddenToolSaveButton = true;
            HiddenToolClearButton = true;

            var sc = new UICommand(new DelegateCommand(AlterRp), null, null, "修改")
            {
                IconType = IconType.reload
            };
            UICommands.Add(sc);
            LoadModel();
        }
        #endregion

        public override void LoadModel()
        {
            
            DbList.Clear();
            DbList = GetDatabaseList(_databaseConfig);
            // On an empty list DbName becomes null, and Add then refuses with a prompt. If the
            // first name equals the current one, the setter skips the re-fetch.
            DbName = DbList.FirstOrDefault();        
        }
        /// <summary>
        /// Forwards a child's rename to listeners of ItemNameChange, keeping the original sender.
        /// </summary>
        private void NameChange(object sender, NameChangedEventArgs e)
        {
            ItemNameChange?.Invoke(sender, e);
        }
        /// <summary>
        /// Rebuilds the collection from the rows in grid order. Each child saves first so its Model
        /// holds the current edits before it is added.
        /// </summary>
        public override void SaveModel()
        {
            var model = Model as ObjectCollection<DataAggregationSource, RPConfig>;

            if (model == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            model.Clear();

            foreach (var aggregationStuffViewModel in ChildViewModels)
            {
                aggregationStuffViewModel.SaveModel();
                var aggregationStuff = aggregationStuffViewModel.Model as RPConfig;
                model.Add(aggregationStuff);
            }
        }  
        private RPItemViewModel CreateTagVariable(RPItemViewModel refTagVariableViewModel)
        {
            try
            {
                // The name suffix is one past the highest existing "rp" number.
                var name = GetNewName("rp", GetMaxNum("rp") + 1);
                var NewTagVariableViewModel = new RPItemViewModel(this, new RPConfig { Name = name });
                AddChild(NewTagVariableViewModel);
                return NewTagVariableViewModel;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Needs a selected database before any dialog opens. The list is re-fetched only when the
        /// server create succeeded.
        /// </summary>
        public override bool Add()
        {
            try
            {
                if (string.IsNullOrEmpty(DbName))
                {
                    ScadaWindowManager.ShowMessage("请先选择数据库!");
                    return false;
                }
                bool result = AddRp(_databaseConfig);
                if (result)
                    GetRps(DbName);

                return result;
            }
            catch (Exception)
            {

                throw;
            }
            finally
            {
                IsModify = false;
            }
           
        }
        /// <summary>
        /// Refuses to drop the policy named "autogen" and the last remaining row, so the database
        /// always keeps at least one policy. On success the rows are re-fetched from the server.
        /// </summary>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                    return false;
                var rpViewModel = selectedBaseViewModel as RPItemViewModel;
                if(rpViewModel.Name== "autogen" ||ChildViewModels.Count == 1)
                {
                    ScadaWindowManager.ShowMessage("默认保留策略不能删除!");
                    return false;
                }
                bool result = Delete(DbName, rpViewModel.Name);
                if (result == false)
                {

                    ScadaWindowManager.ShowMessage("删除保留策略失败!");
                }
                else
                {
                    GetRps(DbName);
                }
                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsModify = false;
            }
          
        }
        /// <summary>
        /// Command handler that ignores its parameters and acts on the currently selected row.
        /// </summary>
        private object AlterRp(object[] paremeters)
        {
            Alter(SelectedRow);
            return null;
        }
        /// <summary>
        /// The dialog starts from a copy of the row's name and duration. Only the duration is sent
        /// to the server, and only when the dialog returns true. If the dialog is cancelled, result
        /// stays true and the rows are simply reloaded.
        /// </summary>
        public bool Alter(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool result = true;
                if (selectedBaseViewModel == null)
                    return result = false;
                var rpViewModel = selectedBaseViewModel as RPItemViewModel;         
               
                var rp = new RetentionPolicy();
                rp.Name = rpViewModel.Name;
                rp.Duration = rpViewModel.Duration;

                var addRpViewModel = new AlterRpViewModel( rp );
                var addRpView = new AddRpView(addRpViewModel);
                var changeNameResult = ScadaWorkbenchManager.ShowWindow(addRpView.CreateWindowSetting("修改保留策略"));
                if (changeNameResult == true)
                {
                    result = Update(DbName, rp.Name, addRpViewModel.Duration);
                }
                if (result == false)
                {

                    ScadaWindowManager.ShowMessage("修改保留策略!");
                }
                else
                {
                    GetRps(DbName);
                }
                IsModify = true;
                return result;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsModify = false;
            }
        }

        /// <summary>
        /// Always refuses: the message says a database must keep at least one retention policy.
        /// </summary>
        public override bool Clear()
        {
            
            ScadaWindowManager.ShowMessage("数据库必须至少有一个保留策略!");
            return false;
        }


        #region
        /// <summary>
        /// ClearChilds runs only after GetRetentionPolicies returns, so a failed fetch keeps the
        /// old rows and only logs a warning. With a non-Influx config nothing changes.
        /// </summary>
        private void GetRps(string dbName)
        {
            try
            {
                var databaseConfig = _databaseConfig.Config as InfluxDbConnectionConfig;
                if (databaseConfig != null)
                {
                    var influxDbClient = new InfluxDbClient(databaseConfig);
                    List<RetentionPolicy> rpList = influxDbClient.GetRetentionPolicies(dbName);
                    ClearChilds();
                    foreach (var rp in rpList)
                    {
                        var rpItem = new RPItemViewModel(rp);
                        AddChild(rpItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("获取保留策略失败:" + ex.Message);
            }
        }
        /// <summary>
        /// Opens the add dialog on an empty RetentionPolicy that SaveModel fills from the inputs.
        /// An empty name or duration is rejected before any server call. A cancelled dialog returns
        /// false with no message.
        /// </summary>
        private bool AddRp(DatabaseConfig databaseConfig)
        {
           
            var retentionPolicy = new RetentionPolicy();

            var addRpViewModel = new AddRpViewModel(retentionPolicy);
            var addRpView = new AddRpView(addRpViewModel);
            var changeNameResult = ScadaWorkbenchManager.ShowWindow(addRpView.CreateWindowSetting("添加保留策略"));
            if (changeNameResult == true)
            {
                addRpViewModel.SaveModel();

                if (string.IsNullOrEmpty(addRpViewModel.RetentionPolicy.Name) || string.IsNullOrEmpty(addRpViewModel.RetentionPolicy.Duration))
                {
                    ScadaWindowManager.ShowMessage("添加保留策略失败!");
                    return false;
                }

               
                var result = Create(DbName, addRpViewModel.RetentionPolicy);
                if (result == false)
                {

                    ScadaWindowManager.ShowMessage("添加保留策略失败!");
                }
               
                return result;
            }
            return false;
        }
        /// <summary>
        /// Returns the client's result, or false when the config is not Influx or the call throws.
        /// The exception is logged, not rethrown.
        /// </summary>
        private bool Create(string dbName, RetentionPolicy retentionPolicy)
        {
            bool result;
            try
            {
                var databaseConfig = _databaseConfig.Config as InfluxDbConnectionConfig;
                if (databaseConfig != null)
                {
                    var influxDbClient = new InfluxDbClient(databaseConfig);

                    result = influxDbClient.CreateRetentionPolicy(dbName, retentionPolicy);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("获取保留策略失败:" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Same pattern as Create: false on a non-Influx config or on a logged exception.
        /// </summary>
        private bool Delete(string dbName, string rpName)
        {
            bool result;
            try
            {
                var databaseConfig = _databaseConfig.Config as InfluxDbConnectionConfig;
                if (databaseConfig != null)
                {
                    var influxDbClient = new InfluxDbClient(databaseConfig);

                    result = influxDbClient.DropRetentionPolicy(dbName, rpName);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("获取保留策略失败:" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// The duration is in hours: 48 is sent as "48h", with the shard group duration derived
        /// from the same 48 by GetShardGroupDuration. The policy name is passed before the database
        /// name, followed by 1 and false as given.
        /// </summary>
        private bool Update(string dbName, string rpName, int duration)
        {
            bool result;
            try
            {
                var databaseConfig = _databaseConfig.Config as InfluxDbConnectionConfig;
                if (databaseConfig != null)
                {
                    var influxDbClient = new InfluxDbClient(databaseConfig);
                    result = influxDbClient.AlterRetentionPolicy(rpName, dbName, $"{duration}h",
                        InfluxDB.Entities. RetentionPolicy.GetShardGroupDuration(duration),1,false);
                    return result;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("获取保留策略失败:" + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Returns an empty list when the config is not Influx, the server returns null, or the
        /// call throws; the exception is traced, not rethrown.
        /// </summary>
        public List<string> GetDatabaseList(DatabaseConfig databaseConfig)
        {
            List<string> databases = new List<string>();
            try
            {
                var config = databaseConfig.Config as InfluxDbConnectionConfig;
                if (config != null)
                {
                    var databaseReult = new InfluxDbClient(config).ShowDatabases();
                    if (databaseReult != null)
                    {
                        databases = databaseReult;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(ex.Message);
            }
            return databases;
        }
        #endregion
        public List<string> DbList
        {
            get { return _DbList ?? (_DbList = new List<string>()); }
            // Raises the change notification so bound views pick up the replaced list.
            set { _DbList = value;  OnPropertyChanged("DbList"); }
        }

        public string DbName
        {
            get
            {
              return   _dbName;                
            }        
            set
            {
               
                // Re-fetches only when the value actually changes, so assigning the same name
                // again does not reload the rows.
                if (_dbName != value)
                {
                    _dbName = value;                 
         
                    GetRps(_dbName);
                }
            }
        }
    }
}
