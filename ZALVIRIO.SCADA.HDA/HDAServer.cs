/*
 * Runs history recording. Load reads the JSON configuration and fills in missing sections. Start
 * turns each configured tag into a TagRecorder and each relational aggregation rule into an
 * AggregationTask, and Stop disposes them all. Every started worker goes into one list, which Stop
 * walks and clears, so Start can run again without leaving old timers or event handlers behind.
 * Load must come before Start, since Start reads HDAConfig without a null check; the HDACommand
 * made in the constructor queries through the same HDAConfig.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.HDA.ExtensionData;
using ZALVIRIO.SCADA.HDA.Model;
using ZALVIRIO.SCADA.HDA.Server;
using ZALVIRIO.SCADA.InfluxDB.Entities;

namespace ZALVIRIO.SCADA.HDA
{
    /// <summary>
    /// 历史数据模块：运行时按各数据源的归档设置把变量记录到其数据库，并在关系数据库上按间隔执行聚合规则
    /// （InfluxDB 上的聚合为保存时建立的连续查询）
    /// </summary>
    public class HDAServer : Runner
    {
        /// <summary>
        /// Holds every recorder and aggregation task started by Start; only Stop disposes and
        /// empties it.
        /// </summary>
        private readonly List<IDisposable> _workers = new List<IDisposable>();

        public HDAServer()
        {
            Command = new HDACommand(this);
        }

        public override string ClassType
        {
            // Type name plus the assembly's module file name; the setter ignores assignments, so
            // the value always describes this class.
            get { return typeof(HDAServer).FullName + "," + typeof(HDAServer).Assembly.ManifestModule.Name; }
            set { }
        }

        public HDAConfig HDAConfig { get; set; }

        public override bool Init()
        {
            Status = ControllerStatus.Normal;
            return true;
        }

        /// <summary>
        /// A missing or unreadable file gives an empty configuration.
        /// </summary>
        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(fileName);
            Repository.Load(typeof(HDAConfig));
            // Falling back to a new config leaves HDAConfig non-null after Load, which Start
            // relies on.
            HDAConfig = Repository.Model as HDAConfig ?? new HDAConfig();
            // Missing sections get named defaults, and on every load both sections, including ones
            // read from the file, get this server as Parent.
            HDAConfig.DataAggregationSource = HDAConfig.DataAggregationSource ?? new DataAggregationSource { Name = "DataAggregation" };
            HDAConfig.ExtionItemGroup = HDAConfig.ExtionItemGroup ?? new ExtionItemGroup { Name = "ExtionItemGroup" };
            HDAConfig.DataAggregationSource.Parent = this;
            HDAConfig.ExtionItemGroup.Parent = this;
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            Repository = new JsonRepository(fileName, HDAConfig);
            Repository.Save();
            return true;
        }

        /// <summary>
        /// A tag missing from the project, or a source or rule whose database cannot be reached,
        /// is logged and left out.
        /// </summary>
        public override bool Start()
        {
            // Stopping first disposes the workers of an earlier Start, so a restart does not
            // record each tag twice.
            Stop();
            var project = ServerHostManager.GetServerHost().Project;
            foreach (var source in HDAConfig.DataSources)
            {
                // Sources without tag settings are skipped before any store is created.
                if (source.TagSettings.Count == 0)
                    continue;
                try
                {
                    var store = HistoryStore.Create(source.DatabaseConfig);
                    // A null store skips the source without a log entry.
                    if (store == null)
                        continue;
                    foreach (var setting in source.TagSettings)
                    {
                        // A tag is recorded only when its key names a project object that is an
                        // ITag and its setting is not null; a null setting also ends in the
                        // not-found warning.
                        if (project.Objects.TryGetValue(setting.Key, out var obj) && obj is ITag tag && setting.Value != null)
                        {
                            var recorder = new TagRecorder(store, source.ModuleName, setting.Key, tag, setting.Value);
                            recorder.Start();
                            _workers.Add(recorder);
                        }
                        else
                        {
                            Logger.Warn("HDA 未找到变量 " + setting.Key);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // One exception covers the whole source: recorders already started for it stay
                    // in _workers and keep running, and its remaining tags are left out.
                    Logger.Warn("HDA 数据源 " + source.ModuleName + " 无法记录：" + ex.Message);
                }
            }
            foreach (var aggregation in HDAConfig.DataAggregationSource.DataAggregations)
            {
                var rule = aggregation.QueryRuleConfig;
                // Rules with either database missing, or with InfluxDB on either side, are
                // skipped; InfluxDB rules run as continuous queries made by AggregationsWorker.
                if (rule?.SrcDbConfig?.Config == null || rule.DesDbConfig?.Config == null
                    || rule.SrcDbConfig.Config is InfluxDbConnectionConfig || rule.DesDbConfig.Config is InfluxDbConnectionConfig)
                    continue;
                try
                {
                    var task = new AggregationTask(rule);
                    task.Start();
                    _workers.Add(task);
                }
                catch (Exception ex)
                {
                    Logger.Warn("HDA 聚合 " + aggregation.Name + " 无法执行：" + ex.Message);
                }
            }
            // IsRunning becomes true even when no worker could be started.
            IsRunning = true;
            return true;
        }

        public override bool Stop()
        {
            foreach (var worker in _workers)
            {
                worker.Dispose();
            }
            _workers.Clear();
            IsRunning = false;
            return true;
        }

        public override bool Exit()
        {
            return Stop();
        }
    }
}
