using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// 报警模块: loads the groups and templates from the module file and, while running, keeps the
    /// alarms raised by the alarm items.
    /// </summary>
    public class AlarmServer : Runner
    {
        private readonly List<AlarmRecord> _alarmRecords = new List<AlarmRecord>();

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
            return true;
        }

        public override bool Stop()
        {
            if (!IsRunning)
            {
                return true;
            }
            Logger.Info("AlarmServer 模组停止");
            AlarmManager.Stop();
            IsRunning = false;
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
            AlarmChanged?.Invoke(this, record);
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
            AlarmChanged?.Invoke(this, record);
        }
    }
}
