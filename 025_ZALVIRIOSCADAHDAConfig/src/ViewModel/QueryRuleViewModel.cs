/*
 * Edits one InfluxDB continuous-query rule. The constructor takes a QueryRuleConfig and keeps its
 * source and target DatabaseConfig. LoadModel copies the saved values into notifying properties
 * while a background thread tests both connections and fills the database, measurement and
 * retention-policy lists. Changing a database name rewrites DatabaseName on that side's shared
 * connection config and reloads its lists on another background thread; SrcDbChanged or
 * DesDbChanged is raised once the first load has finished. Setters check values as they arrive: a
 * target table equal to the source table, a retention policy with no fields, and intervals longer
 * than the query range. GetCQsql checks required fields, SaveModel writes the properties back into
 * the config, and the InfluxDB client then builds the query and creates or updates the rule.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Database.Interfaces;
using ZALVIRIO.SCADA.DataHelper;
using ZALVIRIO.SCADA.DataHelper.Enums;
using ZALVIRIO.SCADA.InfluxDB;
using ZALVIRIO.SCADA.InfluxDB.Entities;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    /// <summary>
    /// QueryRuleViewModel 连续查询规则ViewModel
    /// CQ:ContinuousQuery
    /// </summary>
    public class QueryRuleViewModel : BaseViewModel
    {
        #region PublicProperty

        /// <summary>
        /// Shown read-only in the editor; LoadModel fills it from the config and SaveModel writes
        /// it back, so the name is not changed through this view model's UI.
        /// </summary>
        [DisplayName("名称")]
        [ReadOnly(true)]
        public override string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(() => Name);
                }
            }
        }

        /// <summary>
        /// Editable string with change notification only; LoadModel and SaveModel neither read nor
        /// write it, and the same holds for TargetDatabaseStr below.
        /// </summary>
        [DisplayName("源数据字符串")]
        [Limitative("DatabaseString", CanEdit = true)]
        [Required]
        public string SourceDatabaseStr
        {
            get { return _srcDatabaseStr; }
            set {
                if (_srcDatabaseStr != value)
                {
                    _srcDatabaseStr = value;
                    OnPropertyChanged(() => SourceDatabaseStr);
                }
            }
        }

        [DisplayName("目标数据字符串")]
        [Limitative("DatabaseString", CanEdit = true)]
        [Required]
        public string TargetDatabaseStr
        {
            get { return _desDatabaseStr; }
            set
            {
                if (_desDatabaseStr != value)
                {
                    _desDatabaseStr = value;
                    OnPropertyChanged(() => TargetDatabaseStr);
                }
            }
        }


        /// <summary>
        /// 源数据库名
        /// </summary>
        [DisplayName("源数据库名 *")]
        [Limitative(CanEdit = false)]
        [Required]
        public string SrcDbName
        {
            // Null is replaced by an empty string on read, so Remind, GetFilds and the equality
            // checks in the target setters always compare strings, never null.
            get { return _srcDbName ?? (_srcDbName = string.Empty); }
            set
            {
                if (_srcDbName != value)
                {
                    // Aggregation selections are cleared only when an existing name is replaced;
                    // the first assignment, such as from LoadModel while _srcDbName is still null,
                    // keeps the loaded selections.
                    if (!string.IsNullOrEmpty(_srcDbName))//不为第一次
                    {
                        ClearStuff();
                    }
                    _srcDbName = value;
                    // DatabaseName is written into the shared connection config before the
                    // refresh, because GetMeasurementList and GetRpList read the database from
                    // that config, not from SrcDbName; SaveModel stores this same config object in
                    // the rule.
                    if (srcDbConfig != null)
                    {
                        srcDbConfig.Config.DatabaseName = _srcDbName;
                    }
                    // Goes through the SrcMearsuremnt setter, which clears aggregation selections
                    // again if a table was already chosen; on first load the backing field just
                    // becomes empty here, so the loaded table assigned afterwards clears nothing.
                    SrcMearsuremnt = string.Empty;
                    // Runs on a background thread, so the measurement and retention-policy lists
                    // arrive after this setter has returned.
                    RefreshSrcDbName();
                    OnPropertyChanged(() => SrcDbName);
                }
            }
        }

        /// <summary>
        /// Tests the source connection and, on success, replaces SrcMearsurementList and SrcRpList,
        /// so their change notifications and SrcDbChanged come from this background thread, not the
        /// caller's. A failed test leaves both lists unchanged.
        /// </summary>
        void RefreshSrcDbName()
        {
            //RefreshSrcDbName
            new Thread(() =>
            {
                var task = TestConnect(srcDbConfig);
                // Blocks only this background thread until the connection-test task ends.
                Task.WaitAll(task);
                if (task.Result)
                {
                    SrcMearsurementList = GetMeasurementList(srcDbConfig);
                    SrcRpList = GetRpList(srcDbConfig);
                    // SrcDbChanged stays suppressed until LoadModel's loading thread has set
                    // InitCompleted; before that, only that loading thread raises the changed
                    // events.
                    if (InitCompleted)
                        SrcDbChanged?.Invoke(null, new System.EventArgs());
                }
            })
            { IsBackground = true }.Start();
        }
        /// <summary>
        /// 目标数据库名
        /// </summary>
        [DisplayName("目标数据库名 *")]
        [Limitative(CanEdit = false)]
        [Required]
        public string DesDbName
        {
            get
            {
                return _desDbName ?? (_desDbName = string.Empty);
            }
            set
            {
                if (_desDbName != value)
                {
                    // A non-empty target database is refused when it equals the source database
                    // and both tables already hold the same non-empty name: MearsuremntEvent is
                    // raised and the old value stays, without a change notification. Example: with
                    // source plant/temp and target table temp, choosing target database plant is
                    // refused.
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (SrcDbName == value && SrcMearsuremnt == DesMearsuremnt && !string.IsNullOrEmpty(SrcMearsuremnt) && !string.IsNullOrEmpty(DesMearsuremnt))
                        {
                            MearsuremntEvent?.Invoke(null, new System.EventArgs());
                            return;
                        }
                    }
                    // The target table is cleared before the new database is applied; its setter
                    // also rewrites DatabaseName from _desDbName, which by then already holds the
                    // new value.
                    _desDbName = value;
                    DesMearsuremnt = string.Empty;
                    // Requires desDbConfig to be non-null; LoadModel returns before any setter
                    // runs when either config or its Config is missing.
                    desDbConfig.Config.DatabaseName = _desDbName;
                    // Reloads the target lists on a background thread; DesDbChanged follows only
                    // once InitCompleted is set.
                    RefreshDesDbName();
                    OnPropertyChanged(() => DesDbName);
                }
            }
        }

        /// <summary>
        /// Same shape as RefreshSrcDbName for the target side, except that retention policies go
        /// through GetDesRpName, which clears the old list before replacing it.
        /// </summary>
        void RefreshDesDbName()
        {
            //RefreshDesDbName
            new Thread(() =>
            {
                var task = TestConnect(desDbConfig);
                Task.WaitAll(task);
                if (task.Result)
                {
                    DesMearsurementList = GetMeasurementList(desDbConfig);
                    GetDesRpName(desDbConfig);
                    if (InitCompleted)
                        DesDbChanged?.Invoke(null, new System.EventArgs());
                }
            })
            { IsBackground = true }.Start();
        }
        /// <summary>
        /// 目标表名
        /// </summary>
        [DisplayName("目标数据表 *")]
        [Limitative(CanEdit = true)]
        [Required]
        public string DesMearsuremnt
        {
            get
            {
                return _desMearsuremnt ?? (_desMearsuremnt = string.Empty);
            }
            set
            {
                // There is no equal-value short-circuit, so every assignment raises a change
                // notification. A table equal to the source table in the same non-empty database
                // is refused with a message unless InitTag is set, which lets LoadModel restore a
                // saved rule as it is. Example: with source plant/temp and target database plant,
                // typing temp shows the message and keeps the previous table.
                if (!string.IsNullOrEmpty(value))
                {
                    if (value == SrcMearsuremnt && SrcDbName == DesDbName && !string.IsNullOrEmpty(SrcDbName) && !InitTag)
                    {
                        // The attempted name is recorded even when it is refused.
                        lastDesMearsurement = value;
                        ScadaWindowManager.ShowMessage("源数据表名称不能和数据表名称相同");
                        return;
                    }
                }
                lastDesMearsurement = value;
                _desMearsuremnt = value;
                // DatabaseName is rewritten from _desDbName on every table change, keeping the
                // connection config aimed at the chosen target database.
                if (desDbConfig.Config != null)
                {
                    desDbConfig.Config.DatabaseName = _desDbName;
                }

                OnPropertyChanged(() => DesMearsuremnt);
            }
        }

        void RefreshDesMear()
        {
            //RefreshDesMear
            new Thread(() =>
            {
                var task = TestConnect(desDbConfig);
                Task.WaitAll(task);
                if (task.Result)
                {
                    DesMearsurementList = GetMeasurementList(DesDbConfig);
                }
            })
            { IsBackground = true }.Start();
        }
        /// <summary>
        /// 清空聚合字段,聚合函数
        /// </summary>
        void ClearStuff()
        {
            // Empties the lists in place instead of replacing them, so anything holding
            // SettingAggregationStuffs or SettingGroupStuffs sees them empty; AggregationStuffs
            // and GroupStuffs, which LoadModel fills, are not touched.
            SettingAggregationStuffs?.Clear();
            SettingGroupStuffs?.Clear();
            AggregateFuns = string.Empty;
            Tags = string.Empty;
        }

        /// <summary>
        /// 数据表
        /// </summary>
        [DisplayName("源数据表 *")]
        [Limitative(CanEdit = false)]
        [Required]
        public string SrcMearsuremnt
        {
            get
            {
                return _srcMearsuremnt ?? (_srcMearsuremnt = string.Empty);
            }
            set
            {
                if (_srcMearsuremnt != value)
                {
                    // Selections are cleared only when a previous non-empty table is replaced,
                    // because fields and tags are read per table through GetFilds and GetTags.
                    if (!string.IsNullOrEmpty(_srcMearsuremnt))
                    {
                        ClearStuff();
                    }
                    _srcMearsuremnt = value;
                    OnPropertyChanged(() => SrcMearsuremnt);
                }
            }
        }

        /// <summary>
        /// 保留策略
        /// </summary>
        [DisplayName("源保留策略 *")]
        [Limitative(CanEdit = false)]
        [Required]
        public string SrcRetentionPolicyName
        {
            get { return _srcRetentionPolicyName ?? (_srcRetentionPolicyName = string.Empty);  }
            set {
                // No change notification is raised here. A new name is stored only when InitTag is
                // set, as during LoadModel, or when CheckRps finds fields for the source table
                // under that policy; a refused name leaves the previous one in place. Accepting
                // any value clears InitTag, which also ends the load-time bypass in
                // DesMearsuremnt.
                if (_srcRetentionPolicyName != value)
                {
                    // Empty values are ignored, so if LoadModel passes an empty saved policy
                    // nothing is stored and InitTag stays set.
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (InitTag || CheckRps(value))
                        {
                            _srcRetentionPolicyName = value;
                            InitTag = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the source database for the fields of SrcMearsuremnt under rpName. _lastRps holds
        /// the last empty policy reported, so picking that same name again returns false without a
        /// second message until another empty policy is reported. Example: choosing empty policy A
        /// shows the message; choosing A again returns false silently; choosing B with fields
        /// returns true.
        /// </summary>
        bool CheckRps(string rpName)
        {
            var fieldlist = GetFilds(rpName);
            if (_lastRps != rpName)
            {
                if (fieldlist == null || !fieldlist.Any())
                {
                    _lastRps = rpName;
                    ScadaWindowManager.ShowMessage("测量点所选保留策略无数据!");
                    return false;
                }
            }
            // GetFilds returns a non-null list on every path, so Count is reached on repeats as
            // well, and an empty list gives false.
            return fieldlist.Count > 0;
        }

        #endregion
        #region Command

        /// <summary>
        /// 连接数据库命令
        /// </summary>
        public IUICommand ComRefresh
        {
            get
            {
                return _ComRefresh;
            }

            set
            {
                if (value != _ComRefresh)
                {
                    _ComRefresh = value;
                    OnPropertyChanged(() => ComRefresh);
                }
            }
        }

        public IUICommand DatabaseString
        {
            get
            {
                return _databaseString;
            }

            set
            {
                if (value != _databaseString)
                {
                    _databaseString = value;
                    OnPropertyChanged(() => DatabaseString);
                }
            }
        }


        /// <summary>
        /// 数据定义命令
        /// </summary>
        public IUICommand StuffCommand
        {
            get
            {
                return _StuffCommand;
            }

            set
            {
                if (value != _StuffCommand)
                {
                    _StuffCommand = value;
                    OnPropertyChanged(() => StuffCommand);
                }
            }
        }

        /// <summary>
        /// 标签定义命令
        /// </summary>
        public IUICommand GroupCommand
        {
            get
            {
                return _GroupCommand;
            }

            set
            {
                if (value != _GroupCommand)
                {
                    _GroupCommand = value;
                    OnPropertyChanged(() => GroupCommand);
                }
            }
        }
        #endregion
        #region QueryRuleProperty
        /// <summary>
        /// 目标保留策略
        /// </summary>
        [DisplayName("目标保留策略 *")]
        [Limitative(CanEdit = false)]
        [Required]
        public string DesRetentionPolicyName
        {
            get { return _desRetentionPolicyName; }
            set {
                if (_desRetentionPolicyName != value)
                {
                    _desRetentionPolicyName = value;
                    OnPropertyChanged(() => DesRetentionPolicyName);
                }
            }
        }

        /// <summary>
        /// 聚合间隔
        /// </summary>
        [DisplayName("聚合间隔")]
        public int GroupValue
        {
            // A stored 0 reads as 1, so a rule loaded with duration 0 is saved with 1, while
            // GroupInterval.Duration is updated only by the setter and can stay 0.
            get
            {
                if (_groupValue == 0)
                {
                    _groupValue = 1;
                }
                return _groupValue;
            }
            set
            {
                if (_groupValue != value)
                {
                    _groupValue = value;
                    // The value is mirrored into GroupInterval, which is used only by the interval
                    // check; when Resample is on, all three intervals are rechecked and
                    // IntervalCheckEvent is raised on failure, but the new value is kept.
                    GroupInterval.Duration = _groupValue;


                    if (Resample)
                    {
                        if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                            IntervalCheckEvent?.Invoke(null, new EventArgs());
                    }

                    OnPropertyChanged(() => GroupValue);
                }
            }
        }

        /// <summary>
        /// 聚合间隔单位
        /// </summary>
        [DisplayName("单位")]
        [Required]
        public AggregateTimeUnit GroupTimeUnit
        {
            // Unit changes follow the same mirror-and-check path as GroupValue.
            get { return _groupTimeUnit; }
            set
            {
                if (_groupTimeUnit != value)
                {
                    _groupTimeUnit = value;
                    GroupInterval.AggregateTimeUnit = _groupTimeUnit;
                    if (Resample)
                    {
                        if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                            IntervalCheckEvent?.Invoke(null, new EventArgs());
                    }
                    OnPropertyChanged(() => GroupTimeUnit);
                }
            }
        }

        /// <summary>
        /// 执行间隔
        /// </summary>
        [DisplayName("执行间隔")]
        public int EveryValue
        {
            // Same 0-reads-as-1 rule and mirror-and-check path as GroupValue, applied to the every
            // interval.
            get
            {
                if (_everyValue == 0)
                {
                    _everyValue = 1;
                }
                return _everyValue;
            }
            set
            {
                if (_everyValue != value)
                {
                    _everyValue = value;
                    EveryInterval.Duration = _everyValue;
                    if (Resample)
                    {
                        if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                            IntervalCheckEvent?.Invoke(null, new EventArgs());
                    }
                    OnPropertyChanged(() => EveryValue);
                }
            }
        }

        /// <summary>
        /// 执行间隔时间
        /// </summary>
        [DisplayName("执行间隔单位")]
        [Required]
        public AggregateTimeUnit EveryTimeUnit
        {
            get { return _everyTimeUnit; }
            set
            {
                if (_everyTimeUnit != value)
                {
                    _everyTimeUnit = value;
                    EveryInterval.AggregateTimeUnit = _everyTimeUnit;
                    if (Resample)
                    {
                        if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                            IntervalCheckEvent?.Invoke(null, new EventArgs());
                    }
                    OnPropertyChanged(() => EveryTimeUnit);
                }
            }
        }

        /// <summary>
        /// 查询范围
        /// </summary>
        [DisplayName("查询范围")]
        public int ForValue
        {
            // Same rule for the for interval, which is the upper bound in IntervalCheck; a
            // converted value of 0 disables that check.
            get
            {
                if (_forValue == 0)
                {
                    _forValue = 1;
                }
                return _forValue;
            }
            set
            {
                if (_forValue != value)
                {
                    _forValue = value;

                    ForInterval.Duration = _forValue;
                    if (Resample)
                    {
                        if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                            IntervalCheckEvent?.Invoke(null, new EventArgs());
                    }
                    OnPropertyChanged(() => ForValue);
                }
            }
        }

        /// <summary>
        /// 查询范围时间
        /// </summary>
        [DisplayName("查询范围时间单位")]
        [Required]
        public AggregateTimeUnit ForTimeUnit
        {
            get { return _forTimeUnit; }
            set
            {
                if (_forTimeUnit != value)
                {
                    _forTimeUnit = value;
                    ForInterval.AggregateTimeUnit = _forTimeUnit;
                    if (Resample)
                    {
                        if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                            IntervalCheckEvent?.Invoke(null, new EventArgs());
                    }
                    OnPropertyChanged(() => ForTimeUnit);
                }
            }
        }

        /// <summary>
        /// 目标数据库
        /// </summary>
        public DatabaseConfig DesDbConfig
        {
            // The target connection config shared with the rule; the target setters rewrite its
            // DatabaseName.
            get { return desDbConfig; }
        }

        /// <summary>
        /// Last target table name passed to DesMearsuremnt, including refused ones.
        /// </summary>
        string lastDesMearsurement;
        /// <summary>
        /// Last retention policy that CheckRps reported as having no fields.
        /// </summary>
        string _lastRps;
        /// <summary>
        /// 执行结果
        /// </summary>
        public string Result
        {
            get { return _result; }
            set
            {
                if (_result != value)
                {
                    _result = value;
                    OnPropertyChanged(() => Result);
                }
            }
        }
        /// <summary>
        /// 高级属性  GroupBy time Interval
        /// </summary>
        public Interval GroupInterval
        {
            get
            {
                // Created lazily and kept separate from the config's own GroupInterval; GroupValue
                // and GroupTimeUnit mirror into it, and SaveModel copies the plain values, not
                // this object.
                return _groupInterval ?? (_groupInterval = new Interval());
            }
            set
            {
                if (_groupInterval != value)
                {
                    _groupInterval = value;

                    if (Resample)
                    {
                        if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                            IntervalCheckEvent?.Invoke(null, new EventArgs());
                    }

                    OnPropertyChanged(() => GroupInterval);
                    // Replacing the whole interval object marks the model modified; the value and
                    // unit setters change the existing object and do not.
                    IsModify = true;
                }
            }
        }
        /// <summary>
        /// 高级属性 Every Interval
        /// </summary>
        public Interval EveryInterval
        {
            get
            {
                return _everyInterval ??(_everyInterval= new Interval());
            }
            set 
            {
                if (_everyInterval != value)
                {
                    _everyInterval = value;

                    if (Resample)
                    {
                        if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                            IntervalCheckEvent?.Invoke(null, new EventArgs());
                    }

                    OnPropertyChanged(() => EveryInterval);
                    IsModify = true;
                }
            }
        }
        /// <summary>
        /// 高级属性 For Interval
        /// </summary>
        public Interval ForInterval
        {
            get
            {
                return _forInterval ?? (_forInterval = new Interval());
            }
            set 
            {
                if (_forInterval != value)
                {
                    _forInterval = value;

                    if (Resample)
                    {
                        if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                            IntervalCheckEvent?.Invoke(null, new EventArgs());
                    }

                    OnPropertyChanged(() => ForInterval);
                    IsModify = true;
                }
            }
        }
        /// <summary>
        /// 高级属性checkbox
        /// </summary>
        [DisplayName("高级功能")]
        public bool Resample
        {
            // Turning this on runs no check by itself; the intervals are checked on their next
            // change and again in GetCQsql.
            get { return _resample; }
            set 
            {
                if (_resample != value)
                {
                    _resample = value;
                    OnPropertyChanged(() => Resample); 
                }
            }
        }
        /// <summary>
        /// 时间填充方式
        /// </summary>
        public FillType FillType
        {
            get
            {
                return _fillType;
            }
            set
            {
                if (_fillType != value)
                {
                    _fillType = value;
                    OnPropertyChanged(() => FillType);
                }
            }
        }
        /// <summary>
        /// 聚合函数
        /// </summary>
        [DisplayName("聚合函数 *")]
        [StringType(SelectorType.Combination, CommandName = "StuffCommand")]
        public string AggregateFuns
        {
            // Filled from the config on load and emptied by ClearStuff when the source database or
            // table changes.
            get { return _aggregateFuns; }
            set
            {
                if (_aggregateFuns != value)
                {
                    _aggregateFuns = value;
                    OnPropertyChanged(() => AggregateFuns);
                }
            }
        }
        /// <summary>
        /// 聚合函数枚举
        /// </summary>
        public List<string> AggregateEnums
        {
            get;
            private set;
        }

        /// <summary>
        /// 分组字段
        /// </summary>
        [DisplayName("聚合字段 *")]
        [StringType(SelectorType.Combination, CommandName = "GroupCommand")]
        public string Tags
        {
            // Comma-separated tag names; SqlConverter turns them into quoted names for Tagslist
            // when saving, and Remind treats an empty value as missing on its own.
            get { return _tags; }
            set
            {
                if (_tags != value)
                {
                    _tags = value;
                    OnPropertyChanged(() => Tags);
                }
            }
        }

        /// <summary>
        /// 生成结果
        /// </summary>
        public string ExcuteResult
        {
            get { return _excuteResult; }
            set
            {
                if (_excuteResult != value)
                {
                    _excuteResult = value;
                    OnPropertyChanged(() => ExcuteResult);
                }
            }
        }

        /// <summary>
        /// 分组字段列表
        /// </summary>
        public List<string> Tagslist
        {
            // Set from the config on load and rebuilt from Tags by SaveModel.
            get;
            private set;
        }
        string _tags;
        bool _resample;

        FillType _fillType;

        IUICommand _ComRefresh;

        IUICommand _databaseString;

        IUICommand _StuffCommand;

        IUICommand _GroupCommand;

        List<string> _desRplist;
        AggregateTimeUnit _groupTimeUnit;
        AggregateTimeUnit _everyTimeUnit;
        AggregateTimeUnit _forTimeUnit;

        /// <summary>
        /// 源测量名
        /// </summary>
        public Dictionary<string, string> SrcMearsurementList
        {
            get { return _srcMearsurementList; }
            set
            {
                if (value != _srcMearsurementList)
                {
                    _srcMearsurementList = value;
                    OnPropertyChanged(() => SrcMearsurementList);
                }
            }
        }

        /// <summary>
        /// 目标测量名
        /// </summary>
        public Dictionary<string, string> DesMearsurementList
        {
            get { return _desMearsurementList; }
            set
            {
                if (value != _desMearsurementList)
                {
                    _desMearsurementList = value;
                    OnPropertyChanged(() => DesMearsurementList);
                }
            }
        }

        /// <summary>
        /// 数据库名列表
        /// </summary>
        public List<string> SourceDbList
        {
            get { return _sourceDbList ?? (_sourceDbList = new List<string>()); }
            set
            {
                if (value != _sourceDbList)
                {
                    _sourceDbList = value;
                    OnPropertyChanged(() => SourceDbList);
                }
            }
        }

        /// <summary>
        /// 数据库名列表
        /// </summary>
        public List<string> DesDbList
        {
            get { return _desDbList ?? (_desDbList = new List<string>()); }
            set
            {
                if (value != _desDbList)
                {
                    _desDbList = value;
                    OnPropertyChanged(() => DesDbList);
                }
            }
        }

        /// <summary>
        /// 数据保存策略列
        /// </summary>
        public List<string> SrcRpList
        {
            get { return _srcRpList ?? (_srcRpList = new List<string>()); }
            set
            {
                if (_srcRpList != value)
                {
                    _srcRpList = value;
                    OnPropertyChanged(() => SrcRpList);
                }
            }
        }

        /// <summary>
        /// 数据保存策略列
        /// </summary>
        public List<string> DesRplist
        {
            get { return _desRplist??(_desRplist=new List<string>()); }
            set
            {
                if (_desRplist != value)
                {
                    _desRplist = value;
                    OnPropertyChanged(() => DesRplist);
                }
            }
        }


        /// <summary>
        /// Selections as loaded from the config; SaveModel does not write this list back and writes
        /// SettingAggregationStuffs instead.
        /// </summary>
        public List<AggregationStuff> AggregationStuffs
        {
            get
            {
                return _AggregationStuffs ?? (_AggregationStuffs = new List<AggregationStuff>());
            }
            set
            {
                if (_AggregationStuffs != value)
                {
                    _AggregationStuffs = value;
                }
            }
        }
        /// <summary>
        /// Returns a new list holding the same elements, so callers can add or remove entries
        /// without changing AggregationStuffs; the elements themselves are shared.
        /// </summary>
        public List<AggregationStuff> GetAggregationStuffs()
        {
            List<AggregationStuff> _aggregationStuffs = new List<AggregationStuff>();
            AggregationStuffs.ForEach(m =>
            {
                _aggregationStuffs.Add(m);
            }

            );
            return _aggregationStuffs;
        }
        /// <summary>
        /// Same shallow copy for GroupStuffs.
        /// </summary>
        public List<AggregationStuff> GetGroupStuffs()
        {
            List<AggregationStuff> _groupStuffs = new List<AggregationStuff>();
            GroupStuffs.ForEach(m =>
            {
                _groupStuffs.Add(m);
            }
            );
            return _groupStuffs;
        }
        /// <summary>
        /// Edited selections waiting to be saved; SaveModel replaces the config's lists with these
        /// only when they are non-null, and ClearStuff empties them when the source database or
        /// table changes.
        /// </summary>
        public List<AggregationStuff> SettingAggregationStuffs
        {
            get;
            set;
        }
        public List<AggregationStuff> SettingGroupStuffs
        {
            get;
            set;
        }
        /// <summary>
        /// 聚合字段列表
        /// </summary>
        public List<AggregationStuff> GroupStuffs
        {
            get
            {
                return _GroupStuffs ?? (_GroupStuffs = new List<AggregationStuff>());
            }
            set
            {
                if (_GroupStuffs != value)
                {
                    _GroupStuffs = value;
                }
            }
        }

        public RPItemsViewModel RPItemsViewModel
        {
            get;set;
        }
        public AggreStuffsViewModel AggreStuffsViewModel
        {
            get;set;
        }
        public AggreStuffsViewModel GroupStuffsViewModel
        {
            get;set;
        }

        /// <summary>
        /// 采样时间检查
        /// </summary>
        /// <param name="group"></param>
        /// <param name="every"></param>
        /// <param name="forInterval"></param>
        /// <returns></returns>
        private bool IntervalCheck(Interval group, Interval every, Interval forInterval)
        {
            // When both the group and every durations are 0, the check passes without converting
            // anything. Otherwise the converted every and group values must not exceed the
            // converted for value; a converted for value of 0 lets everything pass.
            if (group.Duration == 0 && every.Duration == 0)
            {
                return true;
            }
            long gv = ConvertInterval(group);
            long ev = ConvertInterval(every);
            long fv = ConvertInterval(forInterval);
            // Example: group 10 m converts to 600000 and for 5 m to 300000; since 600000 > 300000
            // the check returns false. With for 0 h, fv is 0 and the check passes.
            if ((ev > fv && fv > 0) || (gv > fv && fv > 0))
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// 转换时间间隔
        /// </summary>
        /// <param name="interval"></param>
        /// <returns></returns>
        private long ConvertInterval(Interval interval)
        {
            // Scales the duration by a per-unit factor: ns 1, ms 1000, m 60000, h 3600000, d
            // 86400000. A unit without a case keeps factor 0, so its interval converts to 0; for
            // the for interval that switches IntervalCheck off.
            long convertFormula = 0;
            switch (interval.AggregateTimeUnit)
            {
                case AggregateTimeUnit.ns:
                    convertFormula = 1;
                    break;

                case AggregateTimeUnit.ms:
                    convertFormula = 1 * 1000;
                    break;

                case AggregateTimeUnit.m:
                    convertFormula = 1 * 1000 * 60;
                    break;

                case AggregateTimeUnit.h:
                    convertFormula = 1 * 1000 * 60 * 60;
                    break;

                case AggregateTimeUnit.d:
                    convertFormula = 1 * 1000 * 60 * 60 * 24;
                    break;
            }
            return interval.Duration * convertFormula;
        }



        /// <summary>
        /// Set once by LoadModel's loading thread at the end of its pass; until then the refresh
        /// threads do not raise SrcDbChanged or DesDbChanged.
        /// </summary>
        private bool InitCompleted;
        private string _srcDbName;
        private string _desDbName;
        private string _desDatabaseStr;
        private string _srcDatabaseStr;
        /// <summary>
        /// These start as empty dictionaries; the list properties replace them with new
        /// dictionaries keyed and valued by measurement name.
        /// </summary>
        public Dictionary<string, string> _srcMearsurementList = new Dictionary<string, string>();
        public Dictionary<string, string> _desMearsurementList = new Dictionary<string, string>();


        List<string> _sourceDbList;
        List<string> _desDbList;
        List<string> _srcRpList;


        /// <summary>
        /// MearsuremntEvent signals a refused target database and IntervalCheckEvent a failed
        /// interval check. SrcDbChanged and DesDbChanged are raised from background threads with a
        /// null sender after the lists are reloaded.
        /// </summary>
        public event EventHandler MearsuremntEvent;
        public event EventHandler IntervalCheckEvent;
        public event EventHandler SrcDbChanged;
        public event EventHandler DesDbChanged;


        /// <summary>
        /// 加载模型
        /// </summary>
        public override void LoadModel()
        {
            // Without both connection configs nothing is loaded and IsModify keeps its value.
            // Otherwise a loading thread fetches the lists while this thread, after a 500 ms
            // pause, copies the saved values through the setters; the two run side by side.
            var queryRuleConfig = Model as QueryRuleConfig;
            if (srcDbConfig?.Config == null || desDbConfig?.Config == null)
            {
                ScadaWorkbenchManager.ShowMessage("数据库配置为空, 请先配置数据库！");
                return;
            }
            if (queryRuleConfig != null)
            {
                try
                {
                    new Thread(() =>
                    {
                        // Both connection tests start before either is awaited, so they run in
                        // parallel.
                        var task = TestConnect(srcDbConfig);
                        var task1 = TestConnect(desDbConfig);
                        Task.WaitAll(task, task1);
                        // The database lists are fetched whether or not the tests succeeded;
                        // GetDatabaseList returns an empty list on failure.
                        SourceDbList = GetDatabaseList(srcDbConfig);
                        DesDbList = GetDatabaseList(desDbConfig);

                        // Whether SrcDbName is already set at this point depends on how far the
                        // main thread has got after its pause; an empty name gives empty lists
                        // instead of queries.
                        if (string.IsNullOrEmpty(SrcDbName))
                        {
                            SrcMearsurementList = new Dictionary<string, string>();
                            SrcRpList = new List<string>();
                            // On the first load InitCompleted is still false here, so this branch
                            // raises no SrcDbChanged; the target branch below raises DesDbChanged
                            // whenever its name is empty.
                            if (InitCompleted)
                                SrcDbChanged?.Invoke(null, new System.EventArgs());
                        }
                        else if (task.Result)
                        {
                            SrcRpList = GetRpList(srcDbConfig);
                            SrcMearsurementList = GetMeasurementList(srcDbConfig);
                            SrcDbChanged?.Invoke(null, new System.EventArgs());
                        }

                        if (string.IsNullOrEmpty(DesDbName))
                        {
                            DesMearsurementList = new Dictionary<string, string>();
                            DesRplist = new List<string>();
                            DesDbChanged?.Invoke(null, new System.EventArgs());
                        }
                        else if (task1.Result)
                        {
                            DesMearsurementList = GetMeasurementList(desDbConfig);
                            GetDesRpName(desDbConfig);
                            DesDbChanged?.Invoke(null, new System.EventArgs());
                        }
                        // From here on, the refresh threads started by later database changes
                        // raise their changed events.
                        InitCompleted = true;
                    })
                    { IsBackground = true }.Start();
                    // Gives the loading thread a head start before the setters below start their
                    // own refresh threads.
                    Thread.Sleep(500);
                    // InitTag lets the saved target table and source retention policy through
                    // their setter checks; it is cleared when SrcRetentionPolicyName accepts a
                    // value.
                    InitTag = true;
                    Name = queryRuleConfig.Name;
                    // Order matters. Each database setter empties its table, so the tables are
                    // assigned after the databases. The tables are still empty when DesDbName runs
                    // its same-table check, so that check passes. InitTag must still be set when
                    // DesMearsuremnt runs, which is why the retention policy, whose setter clears
                    // it, comes after.
                    SrcDbName = queryRuleConfig.SrcDbName;
                    DesDbName = queryRuleConfig.DesDbName;
                    SrcMearsuremnt = queryRuleConfig.SourceMearsuremnt;
                    DesMearsuremnt = queryRuleConfig.DestinationMearsuremnt;
                    SrcRetentionPolicyName = queryRuleConfig.SourceRetentionPolicyName;
                    
                    DesRetentionPolicyName = queryRuleConfig.RetentionPolicyName;

                    // The values go through the setters, so the view model's intervals mirror
                    // them. Resample is assigned afterwards, so no interval check runs during load
                    // unless Resample was already on.
                    GroupValue = queryRuleConfig.GroupInterval.Duration;
                    EveryValue = queryRuleConfig.EveryInterval.Duration;
                    ForValue = queryRuleConfig.ForInterval.Duration;

                    GroupTimeUnit = queryRuleConfig.GroupInterval.AggregateTimeUnit;
                    ForTimeUnit = queryRuleConfig.ForInterval.AggregateTimeUnit;
                    EveryTimeUnit = queryRuleConfig.EveryInterval.AggregateTimeUnit;
                    Resample = queryRuleConfig.Resample;

                    // AggregationStuffs and GroupStuffs take the config's list instances, not
                    // copies.
                    AggregateFuns = queryRuleConfig.AggregateFuns;
                    AggregationStuffs = queryRuleConfig.AggregationStuffs;
                    GroupStuffs = queryRuleConfig.GroupStuffs;
                    Tags = queryRuleConfig.Tags;
                    Tagslist = queryRuleConfig.Tagslist;
                    FillType = queryRuleConfig.FillType;
                }
                catch (Exception e)
                {
                    // Any failure while copying is logged, and IsModify is still reset below.
                    Logger.Exception(e);
                }
            }
            else
            {
                Logger.Info("Model is Null");
                return;
            }
            // Clears the modified flag so that loading alone is not treated as an edit.
            IsModify = false;
        }

        void SrcInit()
        {
            if (string.IsNullOrEmpty(DesDbName))
            {
                DesMearsurementList = new Dictionary<string, string>();
                DesRplist = new List<string>();
                DesDbChanged?.Invoke(null, new System.EventArgs());
            }

            if (string.IsNullOrEmpty(SrcDbName))
            {
                SrcMearsurementList = new Dictionary<string, string>();
                SrcRpList = new List<string>();
                if (InitCompleted)
                    SrcDbChanged?.Invoke(null, new System.EventArgs());
            }
        }
        /// <summary>
        /// 保存模型
        /// </summary>
        public override void SaveModel()
        {
            // Writes the properties into the same QueryRuleConfig passed to the constructor.
            // Intervals are copied as duration and unit values through the 0-reads-as-1 getters,
            // not as the view model's Interval objects.
            QueryRuleConfig queryRuleConfig = Model as QueryRuleConfig;
            if (queryRuleConfig != null)
            {
                try
                {
                    queryRuleConfig.Name = Name;
                    queryRuleConfig.SourceMearsuremnt = SrcMearsuremnt;
                    queryRuleConfig.DestinationMearsuremnt = DesMearsuremnt;
                    queryRuleConfig.SourceRetentionPolicyName = SrcRetentionPolicyName;
                    queryRuleConfig.RetentionPolicyName = DesRetentionPolicyName;
                    queryRuleConfig.GroupInterval.Duration = GroupValue;
                    queryRuleConfig.EveryInterval.Duration = EveryValue;
                    queryRuleConfig.ForInterval.Duration = ForValue;
                    queryRuleConfig.GroupInterval.AggregateTimeUnit = GroupTimeUnit;
                    queryRuleConfig.ForInterval.AggregateTimeUnit = ForTimeUnit;
                    queryRuleConfig.EveryInterval.AggregateTimeUnit = EveryTimeUnit;
                    queryRuleConfig.Resample = Resample;
                    queryRuleConfig.Tags = Tags;
                    queryRuleConfig.AggregateFuns = AggregateFuns;
                    queryRuleConfig.FillType = FillType;
                    // The connection configs are stored by reference, including the DatabaseName
                    // that the setters wrote into them.
                    queryRuleConfig.SrcDbConfig = srcDbConfig;
                    queryRuleConfig.DesDbConfig = desDbConfig;
                    queryRuleConfig.SrcDbName = SrcDbName;
                    queryRuleConfig.DesDbName = DesDbName;
                    // Null Setting lists leave the config's current selections unchanged.
                    if (SettingAggregationStuffs != null)
                        queryRuleConfig.AggregationStuffs = SettingAggregationStuffs;
                    if (SettingGroupStuffs != null)
                        queryRuleConfig.GroupStuffs = SettingGroupStuffs;
                    // Tagslist is rebuilt from Tags on every save; for example, Tags a,b becomes
                    // two names, each wrapped in double quotes.
                    Tagslist = SqlConverter();
                    queryRuleConfig.Tagslist = Tagslist;
                    // Keeps the saved rule for GetCQsql, which hands QueryRuleConfig to the
                    // client.
                    QueryRuleConfig = queryRuleConfig;

                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                }
            }
            else
            {
                Logger.Info("Model is Null");
            }
        }

        /// <summary>
        /// Queries the measurements of the database named in the connection config, not SrcDbName
        /// or DesDbName. Client errors are logged at trace level and give an empty dictionary.
        /// ToDictionary runs outside the try, so duplicate names in the returned list would throw
        /// to the caller.
        /// </summary>
        public Dictionary<string, string> GetMeasurementList(DatabaseConfig databaseConfig)
        {

            List<string> measurementlist = new List<string>();
            try
            {
                var influxDbConfig = databaseConfig.Config as InfluxDbConnectionConfig;
                if (influxDbConfig != null)
                {
                    var client = new InfluxDbClient(influxDbConfig);
                    var mearsurements = client.ShowMeasurements(influxDbConfig.DatabaseName);
                    if (mearsurements != null)
                    {
                        measurementlist = mearsurements;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Trace(e.Message);
            }
            return measurementlist.ToDictionary(k => k, v => v);
        }

        /// <summary>
        /// Splits Tags on commas, skips blank pieces and wraps each piece in double quotes without
        /// trimming. Example: a,,b gives quoted a and quoted b, a, b keeps the space inside the
        /// second name, and blank Tags gives an empty list.
        /// </summary>
        private List<string> SqlConverter()
        {
            string stringTag = Tags;
            List<string> tagsConverterList = new List<string>();
            if (string.IsNullOrWhiteSpace(stringTag))
            {
                return new List<string>();
            }
            if (stringTag.Contains(","))
            {
                var list = stringTag.Split(',');
                foreach (var item in list)
                {
                    if (!string.IsNullOrWhiteSpace(item))
                        tagsConverterList.Add("\"" + item + "\"");
                }
            }
            else
            {
                tagsConverterList.Add("\"" + stringTag + "\"");
            }
            return tagsConverterList;
        }

        /// <summary>
        /// Lists every database on the server; errors are logged and give an empty list.
        /// </summary>
        public List<string> GetDatabaseList(DatabaseConfig databaseConfig)
        {
            List<string> talist = new List<string>();
            try
            {
                var influxDbConfig = databaseConfig.Config as InfluxDbConnectionConfig;
                if (influxDbConfig != null)
                {
                    var client = new InfluxDbClient(influxDbConfig);
                    var dbs = client.ShowDatabases();
                    if (dbs != null)
                    {
                        talist = dbs;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Trace(e.Message);
            }
            return talist;
        }

        /// <summary>
        /// Runs on a thread-pool task. A missing config, or one that is not an InfluxDB connection
        /// config, shows the not-configured message from that task and yields false; otherwise the
        /// client's test result is returned and its message is discarded.
        /// </summary>
        private Task<bool> TestConnect(DatabaseConfig databaseConfig)
        {
            return Task<bool>.Factory.StartNew(() =>
            {
                if (databaseConfig != null)
                {
                    if (databaseConfig?.Config != null)
                    {
                        var influxDbConfig = databaseConfig.Config as InfluxDbConnectionConfig;
                        if (influxDbConfig != null)
                        {
                            var client = new InfluxDbClient(influxDbConfig);
                            string msg;
                            return client.TestConnect(out msg);
                        }
                    }
                }
                ScadaWorkbenchManager.ShowMessage("数据库配置为空,请先配置数据库！");
                return false;
            });
        }

        /// <summary>
        /// 得到数据保存策略列
        /// </summary>
        public List<string> GetRpList(DatabaseConfig databaseConfig)
        {
            // Lists the retention policies of the database named in the connection config; any
            // failure gives an empty list.
            List<string> talist = new List<string>();
            try
            {
                var influxDbConfig = databaseConfig.Config as InfluxDbConnectionConfig;
                if (influxDbConfig != null)
                {
                    var client = new InfluxDbClient(influxDbConfig);
                    var rps = client.GetRetentionPoliciesName(influxDbConfig.DatabaseName);
                    if (rps != null)
                    {
                        talist = rps;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Trace(e.Message);
            }
            return talist;
        }

        /// <summary>
        /// Clears the current list object in place, so holders of the old reference see it empty,
        /// then installs the fetched list, raising the DesRplist notification when it is a
        /// different instance. A notification named RpItemsName is raised as well.
        /// </summary>
        public List<string> GetDesRpName(DatabaseConfig config)
        {
            DesRplist.Clear();
            DesRplist = GetRpList(config);
            OnPropertyChanged("RpItemsName");
            return DesRplist;
        }

        /// <summary>
        /// 获取字段名
        /// </summary>
        /// <returns></returns>
        public List<string> GetFilds(string rpName)
        {
            // Reads the fields of SrcMearsuremnt in SrcDbName under the given policy through the
            // source connection. The result is empty when either name is empty or the call fails,
            // and never null.
            List<string> rpNameFilds = new List<string>();
            var config = srcDbConfig;
            try
            {
                if (string.IsNullOrEmpty(SrcDbName) || string.IsNullOrEmpty(SrcMearsuremnt))
                {
                    return rpNameFilds;
                }
                var influxDbConfig = config.Config as InfluxDbConnectionConfig;
                if (influxDbConfig != null)
                {
                    var client = new InfluxDbClient(influxDbConfig);
                    var fieldStuffs = client.ShowFields(SrcDbName, SrcMearsuremnt, rpName);
                    if (fieldStuffs != null)
                    {
                        return fieldStuffs;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Trace(e.Message);
            }
            return rpNameFilds;
        }

        /// <summary>
        /// 获取TAG
        /// </summary>
        /// <returns></returns>
        public List<string> GetTags()
        {
            // Same lookup for the tag keys of the source table; no retention policy is involved.
            List<string> rpNameTgas = new List<string>();
            var config = srcDbConfig;
            try
            {
                if (string.IsNullOrEmpty(SrcDbName)||string.IsNullOrEmpty(SrcMearsuremnt))
                {
                    return rpNameTgas;
                }
                var influxDbConfig = config.Config as InfluxDbConnectionConfig;
                if (influxDbConfig != null)
                {
                    var client = new InfluxDbClient(influxDbConfig);
                    var fieldStuffs = client.ShowTags(SrcDbName, SrcMearsuremnt);
                    if (fieldStuffs != null)
                    {
                        return fieldStuffs;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Trace(e.Message);
            }
            return rpNameTgas;
        }

        /// <summary>
        /// Stops at the first failure: missing required fields, then the interval check when
        /// Resample is on. SaveModel runs before the interval check, so a rule with bad intervals
        /// is still written into the config object, though not sent to the server.
        /// </summary>
        public void GetCQsql()
        {
            if (Remind())
            {
                return;
            }
            SaveModel();

            try
            {
                if (Resample)
                {
                    if (!IntervalCheck(GroupInterval, EveryInterval, ForInterval))
                    {
                        IntervalCheckEvent?.Invoke(null, new System.EventArgs());
                        return;
                    }
                }
                // The query is built and created through the source connection; the rule itself
                // carries the target database and policy.
                var influxDbConfig = srcDbConfig.Config as InfluxDbConnectionConfig;
                if (influxDbConfig != null)
                {
                    var client = new InfluxDbClient(influxDbConfig);
                    // Result holds the generated query string and is set even if the create call
                    // below fails.
                    Result = client.GetContinuousQuery(QueryRuleConfig);
                    string error;
                    // ExcuteResult shows success or the client's error; with a source config that
                    // is not an InfluxDB config, neither is set and the old result stays.
                    if (client.CreateOrUpdateQueryRule(QueryRuleConfig, out error))
                    {
                        ExcuteResult = "生成成功!";
                    }
                    else
                        ExcuteResult = "生成失败!\n" + error;
                }
            }
            catch (Exception e)
            {
                // Exceptions leave ExcuteResult unchanged and are logged only at trace level.
                Logger.Trace(e.Message);
            }
        }

        /// <summary>
        /// 必填字段检查
        /// </summary>
        /// <returns></returns>
        public bool Remind()
        {
            // Returns true when something is missing. Because && binds tighter than ||, the last
            // group fails when DesRetentionPolicyName and AggregateFuns are both empty, or when
            // Tags alone is empty, so a target policy without an aggregate function passes.
            if (string.IsNullOrEmpty(SrcDbName) ||
                string.IsNullOrEmpty(DesDbName) ||
                string.IsNullOrEmpty(SrcMearsuremnt) ||
                string.IsNullOrEmpty(DesMearsuremnt) ||
                string.IsNullOrEmpty(SrcRetentionPolicyName) ||
                (string.IsNullOrEmpty(DesRetentionPolicyName) && string.IsNullOrEmpty(AggregateFuns)
                || string.IsNullOrEmpty(Tags))
                )
            {
                ScadaWorkbenchManager.ShowMessage("带*号的必填字段不能为空!");
                return true;
            }
            return false;
        }


        #endregion
        #region PrivateData
        /// <summary>
        /// Connection configs shared with the rule object; the database setters change DatabaseName
        /// on them directly.
        /// </summary>
        ZALVIRIO.SCADA.Database.DatabaseConfig srcDbConfig;
        ZALVIRIO.SCADA.Database.DatabaseConfig desDbConfig;

        private string _name;
        string _srcRetentionPolicyName;
        string _desRetentionPolicyName;
        string _desMearsuremnt;
        string _srcMearsuremnt;
        int _groupValue;
        int _forValue;
        int _everyValue;

        QueryRuleConfig _queryRuleConfig;

        /// <summary>
        /// Falls back to a new, empty config when SaveModel never assigned one, for example because
        /// Model is not a QueryRuleConfig; GetCQsql would then work on that empty rule.
        /// </summary>
        public QueryRuleConfig QueryRuleConfig
        {
            get
            {
                return _queryRuleConfig ?? (_queryRuleConfig = new QueryRuleConfig());
            }
            set
            {
                _queryRuleConfig = value;
            }
        }

        Interval _groupInterval;
        Interval _everyInterval;
        Interval _forInterval;
        string _result;

        string _aggregateFuns;
        string _excuteResult;

        List<AggregationStuff> _AggregationStuffs;
        List<AggregationStuff> _GroupStuffs;
        /// <summary>
        /// Load-time bypass flag: set by LoadModel and cleared by the source retention-policy
        /// setter.
        /// </summary>
        bool InitTag;
        #endregion
        #region querybuilder
        /// <summary>
        /// Takes the connection configs from the rule before LoadModel runs, since LoadModel
        /// returns early if either is missing; a null rule throws here.
        /// </summary>
        public QueryRuleViewModel(QueryRuleConfig queryRuleConfig)
        {
            srcDbConfig = queryRuleConfig.SrcDbConfig;
            desDbConfig = queryRuleConfig.DesDbConfig;
            Model = queryRuleConfig;
            LoadModel();
        }
        #endregion
    }
}
