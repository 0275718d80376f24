using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.HDA.Server;

namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// 报警模块: loads the groups and templates from the module file and, while running, keeps the
    /// alarms raised by the alarm items (and those taken from other nodes by its AlarmCommand) and
    /// records its own in the database of its HDA data source.
    /// </summary>
    public class AlarmServer : Runner
    {
        /// <summary>
        /// 报警历史的 HDA 数据源名，也是历史表名
        /// </summary>
        public const string SourceName = "AlarmServer";

        private readonly List<AlarmRecord> _alarmRecords = new List<AlarmRecord>();

        /// <summary>
        /// How often (ms) the alarm items are scanned between values.
        /// </summary>
        private const int ScanInterval = 500;

        private HistoryStore _store;

        private Timer _scan;

        private ScriptEngine _engine;

        private ScriptScope _scope;

        private readonly Dictionary<string, CompiledCode> _expressions = new Dictionary<string, CompiledCode>();

        private readonly HashSet<string> _failedExpressions = new HashSet<string>();

        public AlarmServer()
        {
            Command = new AlarmCommand(this);
        }

        /// <summary>
        /// The type name with the module file name identifies this runner; assigned values are
        /// ignored.
        /// </summary>
        public override string ClassType
        {
            get => typeof(AlarmServer).FullName + "," + typeof(AlarmServer).Assembly.ManifestModule.Name;
            set { }
        }

        public AlarmManager AlarmManager { get; set; }

        /// <summary>
        /// The alarms raised and not yet recovered, oldest first.
        /// </summary>
        [JsonIgnore]
        public List<AlarmRecord> AlarmRecords
        {
            get
            {
                lock (_alarmRecords)
                {
                    return _alarmRecords.ToList();
                }
            }
        }

        /// <summary>
        /// Raised for each record that is raised or recovered.
        /// </summary>
        public event EventHandler<AlarmRecord> AlarmChanged;

        /// <summary>
        /// Every ScanInterval while running: the started items check their conditions, delays and
        /// no-change limits again.
        /// </summary>
        internal event Action Scanning;

        public override bool Init()
        {
            Status = ControllerStatus.Normal;
            return true;
        }

        /// <summary>
        /// A missing or unreadable file gives an empty module.
        /// </summary>
        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(fileName);
            Repository.Load(typeof(AlarmManager));
            AlarmManager = Repository.Model as AlarmManager ?? new AlarmManager();
            AlarmManager.Parent = this;
            AlarmManager.RootGroup.Parent = AlarmManager;
            AlarmManager.AlarmTemplate.Parent = AlarmManager;
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            Repository = new JsonRepository(fileName, AlarmManager, isIgnoreEmptyVal: false);
            Repository.Save();
            return true;
        }

        public override bool Start()
        {
            if (IsRunning)
            {
                return false;
            }
            Logger.Info("AlarmServer 模组启动");
            IsRunning = true;
            AlarmManager.Start(this);
            _scan = new Timer(_ =>
            {
                try
                {
                    Scanning?.Invoke();
                }
                catch (Exception ex)
                {
                    Logger.WarnException(ex);
                }
            }, null, ScanInterval, ScanInterval);
            return true;
        }

        public override bool Stop()
        {
            if (!IsRunning)
            {
                return true;
            }
            Logger.Info("AlarmServer 模组停止");
            _scan?.Dispose();
            AlarmManager.Stop();
            AlarmRecords.ForEach(r => Recover(r, AlarmStatus.AlarmRevoceryUnknow));
            IsRunning = false;
            _store = null;
            _engine = null;
            _expressions.Clear();
            return true;
        }

        public override bool Exit()
        {
            return Stop();
        }

        internal void Raise(AlarmRecord record)
        {
            lock (_alarmRecords)
            {
                _alarmRecords.Add(record);
            }
            Logger.Info($"报警产生 {record.AlarmSource} {record.Name}: {record.Value}");
            Changed(record, record.TriggerTime);
        }

        internal void Recover(AlarmRecord record, AlarmStatus status)
        {
            lock (_alarmRecords)
            {
                _alarmRecords.Remove(record);
            }
            record.AlarmStatus = status;
            record.RecoveryTime = DateTime.Now;
            Logger.Info($"报警恢复 {record.AlarmSource} {record.Name}");
            Changed(record, record.RecoveryTime.Value);
        }

        /// <summary>
        /// Acknowledges the raised alarms that match and are not acknowledged yet; an alarm of
        /// AddAlarm recovers instead. False when none matches.
        /// </summary>
        internal bool Ack(Func<AlarmRecord, bool> match)
        {
            var records = AlarmRecords.Where(r => r.AlarmStatus == AlarmStatus.Triggered && match(r)).ToList();
            foreach (var record in records)
            {
                if (record.AlarmSource == AlarmCommand.EapSource && !record.IsRemote)
                {
                    Recover(record, AlarmStatus.AlarmRevocery);
                    continue;
                }
                record.AlarmStatus = AlarmStatus.Acked;
                Logger.Info($"报警确认 {record.AlarmSource} {record.Name}");
                Changed(record, DateTime.Now);
            }
            return records.Count > 0;
        }

        /// <summary>
        /// A change of this node's own alarm renews the alarm collection and is recorded (at the
        /// given time); every change raises AlarmChanged.
        /// </summary>
        internal void Changed(AlarmRecord record, DateTime time)
        {
            if (!record.IsRemote)
            {
                ((AlarmCommand)Command).AlarmCollection.Alarms = AlarmRecords.Where(r => !r.IsRemote).ToList();
                Record(record, time);
            }
            AlarmChanged?.Invoke(this, record);
        }

        /// <summary>
        /// Writes the record (as JSON text) under its alarm item's full name, kept apart from the
        /// item's other records of that time by its rule item and status; without the HDA module's
        /// data source nothing is recorded.
        /// </summary>
        private void Record(AlarmRecord record, DateTime time)
        {
            try
            {
                Store?.Write(SourceName, record.AlarmSource, JsonConvert.SerializeObject(record), time, record.Name + "." + record.AlarmStatus);
            }
            catch (Exception ex)
            {
                Logger.Warn("报警记录失败：" + ex.Message);
            }
        }

        /// <summary>
        /// The records written from start to end, oldest first; none without the data source.
        /// </summary>
        internal List<string> ReadHistory(DateTime start, DateTime end)
        {
            return Store?.Read(SourceName, start, end) ?? new List<string>();
        }

        /// <summary>
        /// An alarm condition's expression, evaluated as the program module evaluates its
        /// conditions: Python over mellaria (the project's script object, else one that reads the
        /// project's objects) and the project's commands. One that fails counts as false.
        /// </summary>
        internal bool IsTrue(string expression)
        {
            expression = expression ?? "";
            lock (_expressions)
            {
                try
                {
                    if (_engine == null)
                    {
                        var project = ServerHostManager.GetServerHost().Project;
                        _engine = Python.CreateEngine();
                        _scope = _engine.CreateScope(project.Commands.ToDictionary(c => c.Key, c => (object)c.Value));
                        _scope.SetVariable("mellaria", project.ScriptObject ?? new ObjectReader());
                    }
                    if (!_expressions.TryGetValue(expression, out var code))
                    {
                        _expressions[expression] = code = _engine.CreateScriptSourceFromString(expression, SourceCodeKind.Expression).Compile();
                    }
                    return _engine.Operations.ConvertTo<bool>(code.Execute(_scope));
                }
                catch (Exception ex)
                {
                    if (_failedExpressions.Add(expression))
                    {
                        Logger.Warn($"报警条件 {expression} 求值失败：{ex.Message}");
                    }
                    return false;
                }
            }
        }

        private DatabaseConfig DatabaseConfig
        {
            get
            {
                HDAConfigHelper.TryGetDatabaseConfig(ServerHostManager.GetServerHost().Project?.PlugIns.OfType<HDAServer>().FirstOrDefault(), SourceName, out var config);
                return config;
            }
        }

        /// <summary>
        /// The store of the HDA module's data source, made at its first use.
        /// </summary>
        private HistoryStore Store
        {
            get
            {
                lock (_alarmRecords)
                {
                    return _store = _store ?? HistoryStore.Create(DatabaseConfig);
                }
            }
        }

        /// <summary>
        /// mellaria of the conditions when no program module gives the project its script object.
        /// </summary>
        public class ObjectReader
        {
            public object GetPropertyValue(string fullName, string propertyName)
            {
                return ServerHostManager.GetServerHost().Project.Objects[fullName].GetPropertyValue(propertyName);
            }
        }
    }
}
