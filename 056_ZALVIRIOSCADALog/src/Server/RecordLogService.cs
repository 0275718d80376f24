/*
 * Collects log entries and sends each one to a daily text file, an optional database and all
 * WebSocket sessions. Entries arrive either as BaseLogEntry objects through AppendLog, which
 * RabbitMQChannel calls via the static LogService, or as log4j XML bytes through AddLog. Both
 * paths fill LogQueue with text lines. When the level passes the database threshold and saving is
 * on, they also fill DBLogQueue with entries. Start creates RecordLog, which drains LogQueue to
 * the file, and either RecordLogToInfluxdb or RecordLogToDB, which drain DBLogQueue in batches. It
 * also starts the WebSocket service, the Web API server and, if enabled, the RabbitMQ consumer,
 * and Stop shuts them down.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataHelper.Core;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Log.Entry;
using ZALVIRIO.SCADA.Log.RabbitMQ;
using ZALVIRIO.SCADA.Log.WebAPI;
using System.Xml.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Database.Sugar;
using ZALVIRIO.SCADA.WebSocket.Interfaces;
using ZALVIRIO.SCADA.WebSocket.Run;
using ZALVIRIO.SCADA.WebSocket.WebSocketWrapper;
using WebSocketConfig = ZALVIRIO.SCADA.WebSocket.WsConfig;

namespace ZALVIRIO.SCADA.Log.Server
{
    public class RecordLogService
    {
        private readonly LogServerHost _host;
        private WsWrapperManager _wsWrapperManager;
        private MELLARIAService _mellariaService;

        /// <summary>
        /// Set by every constructor call, so the most recent instance receives all RabbitMQ
        /// messages.
        /// </summary>
        public static RecordLogService LogService;
        /// <summary>
        /// Static, so the database helpers are shared by all instances; Start creates whichever one
        /// the configured DBType needs.
        /// </summary>
        private static DBHelper dbHelper { get; set; }
        private static InfluxdbHelper helper { get; set; }

        private WebApiServer _webapiServer { get; set; }

        private RabbitMQChannel _rabbitMQChannel { get; set; }
        protected AdvancedThread ThreadRecordLog { get; set; }
        protected AdvancedThread ThreadRecordLogToDB { get; set; }

        public bool IsStarted { get; private set; }

        private readonly ConcurrentDictionary<WsWrapper, object> _onlineSessions = new ConcurrentDictionary<WsWrapper, object>();

        /// <summary>
        /// Each queued item is a complete line ending in a newline and is written to the file
        /// unchanged. Lines from AppendLog are JSON, and lines from AddLog are raw log4j XML.
        /// </summary>
        internal ConcurrentQueue<string> LogQueue = new ConcurrentQueue<string>();
        internal ConcurrentQueue<BaseLogEntry> DBLogQueue = new ConcurrentQueue<BaseLogEntry>();
        /// <summary>
        /// Starts at construction, so the first time-based database flush waits SaveCycle seconds
        /// from then.
        /// </summary>
        private DateTime LastDbRecordDate { get; set; } = DateTime.Now;

        public RecordLogService(LogServerHost host)
        {
            _host = host;
            LogService = this;
        }

        /// <summary>
        /// Sends one entry to the file queue, the database queue and every WebSocket session, in
        /// that order.
        /// </summary>
        public void AppendLog(BaseLogEntry logEntry)
        {
            LogQueue.Enqueue($"{JsonHelper.JsonSerialize(logEntry)}{Environment.NewLine}");
            // Enum.Parse throws for a null or unknown Level. By then the file line is already
            // queued, but the database queue and WebSocket sends are skipped.
            if ((int)Enum.Parse(typeof(LogLevel), logEntry.Level, true) >= (int)_host.Config.DBConfig.LogLevel && _host.Config.DBConfig.EnableSaveToDB)
            {
                DBLogQueue.Enqueue(logEntry);
            }
            var ret = JsonHelper.JsonSerialize(logEntry);
            // Needs Start to have created _wsWrapperManager; otherwise the null-conditional yields
            // null, and a foreach over null throws.
            foreach (var session in _wsWrapperManager?.GetAllSession())
            {
                session.Send(ret);

            }
        }

        /// <summary>
        /// The file worker and the WebSocket manager are created before RabbitMQ starts, because
        /// AppendLog, which consumed messages reach, uses the manager.
        /// </summary>
        public void Start()
        {
            try
            {
                IsStarted = true;
                ThreadRecordLog = new AdvancedThread(RecordLog);
                ThreadRecordLog.Start();

                _wsWrapperManager = new WsWrapperManager();
                _mellariaService = new NetRun(_wsWrapperManager, new WebSocketConfig { Port = _host.Config.WebSocketConfig.Port });
                _mellariaService.Start();


                if (_host.Config.DBConfig.EnableSaveToDB)
                {
                    if (_host.Config.DBConfig.DBType == DBType.Influxdb)
                    {
                        try
                        {
                            helper = new InfluxdbHelper(_host.Config.DBConfig.DBServer, _host.Config.DBConfig.DBName,
                                _host.Config.DBConfig.UserName, _host.Config.DBConfig.Password);
                            helper.EnsureDataBaseExists(_host.Config.DBConfig.DBName);
                            // Duration is multiplied by 24 before it reaches the retention policy,
                            // so 7 becomes 168.
                            int duration = _host.Config.DBConfig.Duration * 24;
                            helper.AlterRetentionPolicies(duration);
                            ThreadRecordLogToDB = new AdvancedThread(RecordLogToInfluxdb, 1000);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.ToString());
                        }
                    }
                    else
                    {
                        try
                        {
                            dbHelper = new DBHelper(_host.Config.DBConfig.DBType, _host.Config.DBConfig.DBServer, _host.Config.DBConfig.DBName, _host.Config.DBConfig.UserName, _host.Config.DBConfig.Password);
                            ThreadRecordLogToDB = new AdvancedThread(RecordLogToDB, 1000);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e.ToString());
                        }
                    }
                    // Stays null when helper setup failed in either branch, and then no database
                    // worker is started.
                    ThreadRecordLogToDB?.Start();
                }

                // The Web API server always starts, with IsEnable set to true here.
                _webapiServer = new WebApiServer()
                {
                    WebApiConfig = new WebApiConfig()
                    {
                        Ip = _host.Config.WebApiConfig.Ip,
                        IsEnable = true,
                        Port = _host.Config.WebApiConfig.Port
                    }
                };
                _webapiServer.Start();

                if (_host.Config.RabbitMQConfig.IsEnable)
                {
                    _rabbitMQChannel = new RabbitMQChannel();
                    _rabbitMQChannel.RabbitMQConfig = _host.Config.RabbitMQConfig;
                    // Init must come before Start, because the polling thread builds connections
                    // from the factory that Init creates.
                    _rabbitMQChannel.Init();
                    _rabbitMQChannel.Start();
                }
            }
            catch
            {
                // Any exception not caught inside is swallowed here. IsStarted false then makes
                // AddLog ignore input, while parts already started keep running.
                IsStarted = false;
            }
        }

        private void RecordLogToInfluxdb()
        {
            // All failures in this pass are swallowed without logging, and entries already
            // dequeued are not requeued.
            try
            {
                var SaveList = new List<BaseLogEntry>();
                var FullFilePath = GetLogRecordFilePath();
                // Overflow rule: above 100000 queued entries, the oldest are dequeued until 50000
                // remain, so 120000 queued entries lose 70000.
                if (DBLogQueue.Count > 100000)
                {
                    Logger.Warn($"日志的数据库缓存队列超10万条,现有日志{DBLogQueue.Count}条,将丢去日志,丢弃后保留5万条日志");
                    while (DBLogQueue.Count > 50000)
                    {
                        DBLogQueue.TryDequeue(out var result);
                    }
                }

                // Flushes when more than 20000 entries wait or when SaveCycle seconds have passed
                // since the last flush; the timer resets before draining.
                if (DBLogQueue.Count > 20000 || (DateTime.Now - LastDbRecordDate).TotalSeconds > _host.Config.DBConfig.SaveCycle)
                {
                    LastDbRecordDate = DateTime.Now;
                    while (true)
                    {
                        // Drains everything present, including entries added while draining, into
                        // one batch.
                        if (DBLogQueue.IsEmpty || !DBLogQueue.TryDequeue(out var result))
                        {
                            break;
                        }
                        SaveList.Add(result);
                    }
                    if (SaveList.Count > 0)
                    {
                        // Grouped by runtime type, so each type is inserted separately and passed
                        // with the type's short name, for example NormalLog.
                        var SaveClass = SaveList.ToLookup(t => t.GetType());
                        foreach (var item in SaveClass)
                        {
                            if (!helper.InsertRange(item.ToArray(), item.Key.Name))
                            {
                                Logger.Warn("日志写入Influxdb时发生错误");
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Applies the same drop and flush rules as the InfluxDB path. The drained entries are
        /// collected into SaveList and written in one batch per entry type.
        /// </summary>
        private void RecordLogToDB()
        {
            var SaveList = new List<BaseLogEntry>();
            var FullFilePath = GetLogRecordFilePath();
            if (DBLogQueue.Count > 100000)
            {
                Logger.Warn($"日志的数据库缓存队列超10万条,现有日志{DBLogQueue.Count}条,将丢去日志,丢弃后保留5万条日志");
                while (DBLogQueue.Count > 50000)
                {
                    DBLogQueue.TryDequeue(out var result);
                }
            }

            if (DBLogQueue.Count > 20000 || (DateTime.Now - LastDbRecordDate).TotalSeconds > _host.Config.DBConfig.SaveCycle)
            {
                LastDbRecordDate = DateTime.Now;
                while (true)
                {
                    if (DBLogQueue.IsEmpty || !DBLogQueue.TryDequeue(out var result))
                    {
                        break;
                    }
                    SaveList.Add(result);
                }
                // The entries are already dequeued, so a failed insert only logs the error, and
                // the batch is not retried.
                try
                {
                    foreach (var item in SaveList.ToLookup(t => t.GetType()))
                    {
                        dbHelper.InsertRange(item.ToArray());
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e.ToString());
                }
            }
        }
        /// <summary>
        /// Drains LogQueue to the current day's file, then pauses for 100 ms. The path is taken
        /// once per call, so lines drained across midnight land in the earlier day's file.
        /// </summary>
        private void RecordLog()
        {
            try
            {
                var SaveList = new List<NormalLog>();
                var FullFilePath = GetLogRecordFilePath();
                while (true)
                {
                    if (LogQueue.IsEmpty || !LogQueue.TryDequeue(out var log))
                    {
                        break;
                    }
                    // Throws if the LogRecordPath directory is missing; the catch swallows it, and
                    // the dequeued line is lost.
                    File.AppendAllText(FullFilePath, log);

                }
                Thread.Sleep(100);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The Unix epoch in UTC; log4j timestamp attributes count milliseconds from it.
        /// </summary>
        private static readonly DateTime Log4JDateBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
       
        private string GetLogRecordFilePath()
        {
            // Uses the local date, giving one .slog file per calendar day, named with the
            // yyyy-MM-dd pattern.
            var time = DateTime.Now.ToString("yyyy-MM-dd");
            var FileName = $"{time}.slog";

            return Path.Combine(_host.Config.LogRecordPath, FileName);
        }
        public void Stop()
        {
            // Worker threads are aborted first, then the Web API, the RabbitMQ consumer and the
            // WebSocket service are stopped; queued but unwritten lines are not flushed.
            ThreadRecordLog?.Abort();
            ThreadRecordLog = null;

            ThreadRecordLogToDB?.Abort();
            ThreadRecordLogToDB = null;

            _webapiServer?.Stop();
            IsStarted = false;

            _rabbitMQChannel?.Stop();

            _mellariaService?.Stop();
        }

        public void AddLog(byte[] buffer)
        {
            // Input is dropped until Start has succeeded, and anything that does not begin with
            // the <log4j prefix is ignored.
            if (!IsStarted)
                return;

            var s = System.Text.Encoding.UTF8.GetString(buffer);
            if (string.IsNullOrEmpty(s) || !s.StartsWith("<log4j"))
                return;

            XNamespace log4jNs = "unique";
            XNamespace nlogNs = "nlogUnique";
            // Wrapping the fragment in an element that declares the log4j and nlog prefixes lets
            // it parse as XML; the first log4j event element is taken.
            var xLog = XElement.Parse($@"<entry xmlns:log4j=""{log4jNs}"" xmlns:nlog=""{nlogNs}"">{s}</entry>").Element(log4jNs + "event");
            var logLeval = xLog.Attribute("level")?.Value ?? string.Empty;
            // The level is parsed case-insensitively. The file uses LogRecordMinLevel and the
            // database uses DBConfig.LogLevel, and a level that does not parse reaches neither
            // queue but is still broadcast.
            if (Enum.TryParse<LogLevel>(logLeval, true, out var logLv) && (int)logLv >= (int)_host.Config.LogRecordMinLevel)
            {
                LogQueue.Enqueue($"{s}{Environment.NewLine}");
            }
            if (Enum.TryParse<LogLevel>(logLeval, true, out logLv) && (int)logLv >= (int)_host.Config.DBConfig.LogLevel && _host.Config.DBConfig.EnableSaveToDB)
            {
                DBLogQueue.Enqueue(DecodeEntry(s));
            }
            // DecodeEntry runs again here, so the database and WebSocket copies are separate
            // NormalLog objects.
            var normalLog = DecodeEntry(s);
            var str = JsonHelper.JsonSerialize(normalLog);
            foreach (var session in _wsWrapperManager?.GetAllSession())
            {
                session.Send(str);
            }
        }

        /// <summary>
        /// Maps one log4j event to a NormalLog: the logger goes to System, the message to
        /// Description, the machine name property to Source, and the other data properties and
        /// location details into MetaData.
        /// </summary>
        private NormalLog DecodeEntry(string m)
        {
            var now = DateTime.UtcNow;

            XNamespace log4jNs = "unique";
            XNamespace nlogNs = "nlogUnique";
            var xLog = XElement.Parse($@"<entry xmlns:log4j=""{log4jNs}"" xmlns:nlog=""{nlogNs}"">{m}</entry>").Element(log4jNs + "event");

            // The event must contain a log4j message element; otherwise Element returns null, and
            // reading Value throws.
            var message = xLog.Element(log4jNs + "message").Value;
            var classificationId = string.Empty;
            var logger = xLog.Attribute("logger")?.Value ?? string.Empty;
            var level = xLog.Attribute("level")?.Value ?? string.Empty;
            var machineName = "Unknown";
            var metadata = new Dictionary<string, object>();
            var properties = xLog.Element(log4jNs + "properties")?.Elements() ?? Enumerable.Empty<XElement>();
            foreach (var prop in properties)
            {
                if (prop.Name == log4jNs + "data")
                {
                    // Keys go in with Dictionary.Add, so a repeated property name throws. So does
                    // a property named Exception, ClassName, MethodName, SourceFile, SourceLine or
                    // ReceivedTime when that key is added later.
                    var key = prop.Attribute("name")?.Value;
                    var value = prop.Attribute("value")?.Value;

                    // log4jmachinename is immediately used as it's the preferred way to know the hostname
                    if (key == "log4jmachinename")
                        machineName = value;
                    else if (!string.IsNullOrWhiteSpace(key))
                        metadata.Add(key, value);
                }
            }

            var location = xLog.Element(log4jNs + "locationInfo");
            var className = location?.Attribute("class")?.Value ?? string.Empty;
            var methodName = location?.Attribute("method")?.Value ?? string.Empty;
            var fileName = location?.Attribute("file")?.Value ?? string.Empty;
            var lineNumber = location?.Attribute("line")?.Value ?? string.Empty;
            var tsAttrib = xLog.Attribute("timestamp")?.Value;

            var timeStamp = DateTime.UtcNow; // initialize the value with something to not have it sad later

            if (tsAttrib != null)
            {
                // Parsed with the current culture as milliseconds, so 1500 gives 1.5 seconds after
                // the epoch; without the attribute, the decode time in UTC is used.
                var ticks = double.Parse(tsAttrib);
                timeStamp = Log4JDateBase + TimeSpan.FromMilliseconds(ticks);
            }

            // Set with the indexer, so these overwrite properties of the same name instead of
            // throwing.
            metadata["Classification"] = classificationId;

            metadata["Host"] = machineName;

            var entry = new NormalLog()
            {
                System = logger,
                Thread = xLog.Attribute("thread")?.Value ?? string.Empty,
                Description = message,
                Level = level,
                MetaData = metadata,
                Source = machineName,
                TimeStamp = timeStamp.ToLocalTime()
            };
            // ToUpper makes the check case-insensitive, so a message that contains the word
            // exception in any case gets the flag.
            if (entry.Description.ToUpper().Contains("EXCEPTION"))
            {
                entry.MetaData.Add("Exception", true);
            }
            // Location keys are added only when a class attribute exists, and the other three
            // values may then be empty strings.
            if (!string.IsNullOrWhiteSpace(className))
            {
                metadata.Add("ClassName", className);
                metadata.Add("MethodName", methodName);
                metadata.Add("SourceFile", fileName);
                metadata.Add("SourceLine", lineNumber);
            }
            // adding meta data
            metadata.Add("ReceivedTime", now);

            return entry;
        }
    }
}
