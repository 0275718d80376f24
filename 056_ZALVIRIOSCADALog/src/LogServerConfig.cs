using System;
using System.Collections.Generic;
using System.IO;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Log.RabbitMQ;
using ZALVIRIO.SCADA.Log.WebAPI;
using ZALVIRIO.SCADA.WebSocket;

namespace ZALVIRIO.SCADA.Log
{
    /// <summary>
    /// 日志服务器配置
    /// </summary>
    public class LogServerConfig
    {
        /// <summary>
        /// The log datagrams are received on IP:LogServerPort (UDP) and passed on to IP:LogClientPort
        /// (UDP); other log servers pull them over TCP on LogClientPort.
        /// </summary>
        public string IP { get; set; } = AddressIPUtil.GetLocalIPV4();
        public int LogServerPort { get; set; } = 7677;
        public int LogClientPort { get; set; } = 7678;

        /// <summary>
        /// Addresses of the log servers whose logs are pulled, each on this LogClientPort.
        /// </summary>
        public List<string> RemoteLogSources { get; set; } = new List<string>();

        /// <summary>
        /// TCP port on 127.0.0.1 where the development tool adds and removes remote log sources.
        /// </summary>
        public int LogSourcePort { get; set; } = 7681;

        /// <summary>
        /// 日志文件目录 (one yyyy-MM-dd.slog a day)
        /// </summary>
        public string LogRecordPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "LogRecord");
        public LogLevel LogRecordMinLevel { get; set; } = LogLevel.Trace;
        public LogDBConfig DBConfig { get; set; } = new LogDBConfig();
        public WebSocketConfig WebSocketConfig { get; set; } = new WebSocketConfig();
        public WebApiConfig WebApiConfig { get; set; } = new WebApiConfig();
        public RabbitMQConfig RabbitMQConfig { get; set; } = new RabbitMQConfig();
    }

    /// <summary>
    /// 日志数据库配置. DBServer is the database file path for Sqlite and the address
    /// (http://host:8086) for Influxdb.
    /// </summary>
    public class LogDBConfig
    {
        public bool EnableSaveToDB { get; set; }
        public DBType DBType { get; set; } = DBType.Sqlite;
        public string DBServer { get; set; }
        public string DBName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Lowest level stored.
        /// </summary>
        public LogLevel LogLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// Days the time series database keeps the logs; 0 keeps them for ever.
        /// </summary>
        public int Duration { get; set; } = 30;

        /// <summary>
        /// Seconds between writes to the database.
        /// </summary>
        public int SaveCycle { get; set; } = 10;
    }

    /// <summary>
    /// WebSocket推送配置
    /// </summary>
    public class WebSocketConfig : WsConfig
    {
        public WebSocketConfig()
        {
            Port = 7679;
        }
    }
}
