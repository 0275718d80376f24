using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Event.Model;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.HDA.Server;

namespace ZALVIRIO.SCADA.Notification
{
    /// <summary>
    /// 存储：符合规则的事件存入历史数据库（数据库为 HDA 中数据源 "NotificationServer" 的配置）
    /// </summary>
    public class RecordNotificationItem : BaseNotificationItem
    {
        /// <summary>
        /// 数据源名，也是存储的表名
        /// </summary>
        public const string SourceName = "NotificationServer";

        private HistoryStore _store;

        public override NotificationType NotificationType
        {
            get { return NotificationType.Record; }
        }

        /// <summary>
        /// Writes the occurrence (as JSON text) under the event item's full name; without the
        /// HDA module's data source nothing is stored.
        /// </summary>
        public override void Notify(EventRecord record)
        {
            lock (this)
            {
                if (_store == null)
                {
                    var hdaServer = ServerHostManager.GetServerHost().Project.PlugIns.OfType<HDAServer>().FirstOrDefault();
                    if (!HDAConfigHelper.TryGetDatabaseConfig(hdaServer, SourceName, out var databaseConfig) || (_store = HistoryStore.Create(databaseConfig)) == null)
                    {
                        Logger.Warn("事件存储没有数据库配置（HDA 数据源 " + SourceName + "）");
                        return;
                    }
                }
                _store.Write(SourceName, record.FullName, JsonConvert.SerializeObject(record), record.Time);
            }
        }
    }
}
