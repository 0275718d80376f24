/*
 * Web API controller for the log service with three endpoints: a connectivity probe, one that
 * deserializes a posted JSON log entry and hands it to LogService, and a query endpoint. Query
 * works only when the configured database is InfluxDB. It builds an InfluxQL statement from the
 * request, escaping source, label and tag values, and returns the helper's result. It returns null
 * when another database is configured or the log type is rejected.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Log.Entry;
using ZALVIRIO.SCADA.Log.WebAPI.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Log.Server;
using static ZALVIRIO.SCADA.Log.Server.RecordLogService;

namespace ZALVIRIO.SCADA.Log.WebAPI
{
    public class LogRecordController : ApiController
    {
        /// <summary>
        /// Allows only word characters, dots and hyphens, or an empty string, because the log type
        /// is inserted unquoted as the measurement name.
        /// </summary>
        private static readonly Regex MeasurementPattern = new Regex(@"^[\w\.\-]*$");

        [HttpGet]
        public bool IsConnection()
        {
            return true;
        }

        public bool NormalLog([FromBody] NormalLog nLog)
        {
            return true;
        }

        [HttpPost]
        public bool Append([FromBody] JObject log)
        {
            try
            {
                // The JObject is turned back into JSON text and deserialized as BaseLogEntry. Any
                // failure is logged as a warning and reported as false.
                BaseLogEntry logEntry = JsonHelper.JsonDeserialize<BaseLogEntry>(log.ToString());
                LogService.AppendLog(logEntry);
                return true;
            }
            catch (Exception ex)
            {

                Logger.WarnException(ex);
                return false;
            }
        }

        [HttpPost]
        public Object Query([FromBody] LogQueryModel logQueryModel)
        {
            var logServerConfig = LogServerHost.GetInstance().GetConfig();
            if (logServerConfig.DBConfig.DBType == DBType.Influxdb)
            {
                var logType = logQueryModel.LogType ?? string.Empty;
                if (!MeasurementPattern.IsMatch(logType)) return null;
                InfluxdbHelper helper = new InfluxdbHelper(logServerConfig.DBConfig.DBServer, logServerConfig.DBConfig.DBName,
                    logServerConfig.DBConfig.UserName, logServerConfig.DBConfig.Password);
                var sql = "select * from {0} where time>'{1:yyyy-MM-dd HH:mm:ss}' AND time<='{2:yyyy-MM-dd HH:mm:ss}'";
                sql = string.Format(sql, logType.Length == 0 ? "/.*/" : logType, logQueryModel.StartTime.ToUniversalTime(), logQueryModel.EndTime.ToUniversalTime());
                var levels = new Dictionary<string, string>
                {
                    {"trace", " Level = 'TRACE' OR Level='Trace' OR Level='trace' "},
                    {"debug", " Level = 'DEBUG' OR Level='Debug' OR Level='debug' "},
                    {"info", " Level = 'INFO' OR Level='Info' OR Level='info' "},
                    {"warn", " Level = 'WARN' OR Level='Warn' OR Level='warn' "},
                    {"error", " Level = 'ERROR' OR Level='Error' OR Level='error' "},
                    {"fatal", " Level = 'FATAL' OR Level='Fatal' OR Level='fatal' "}
                };
                // Each requested level is lowercased to pick its clause, and that clause accepts
                // the stored Level in upper, title or lower case. Every fragment starts and ends
                // with a space, so joining with a bare "OR" still leaves words separated. Example:
                // ["Info"] adds " AND ( Level = 'INFO' OR Level='Info' OR Level='info' )".
                if (logQueryModel?.Levels?.Count > 0)
                {
                    sql += " AND ";
                    sql += "(" + string.Join("OR", logQueryModel.Levels.Select(t => levels[t.ToLower()])) + ")";
                }
                if (logQueryModel?.Srcs?.Count > 0)
                {
                    sql += " AND ";
                    sql += "(" + string.Join("OR", logQueryModel.Srcs.Select(t => " Source = '" + EscapeLiteral(t) + "' ")) + ")";
                }
                if (logQueryModel?.Lbls?.Count > 0)
                {
                    sql += " AND ";
                    sql += "(" + string.Join("OR", logQueryModel.Lbls.Select(t => " Label = '" + EscapeLiteral(t) + "' ")) + ")";
                }
                if (logQueryModel?.Tags?.Count > 0)
                {
                    sql += " AND ";
                    sql += "(" + string.Join("OR", logQueryModel.Tags.Select(t => " Description=~/" + EscapeRegex(t) + "/ ")) + ")";
                }
                if (logQueryModel.IsDesc) sql += " order by time Desc";
                sql += " limit 5000";
                return helper.Query(sql);
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Doubles backslashes first, then escapes single quotes, so a quote in the value stays
        /// inside the string literal. Example: a'b\c becomes a\'b\\c. In the reverse order, the
        /// backslash added before each quote would be doubled too.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Keeps each backslash together with the character after it, so escapes the caller wrote
        /// pass through unchanged. A lone trailing backslash is doubled and each bare slash is
        /// escaped, so the value can't close the /.../ delimiter. Example: x/y\. becomes x\/y\. and
        /// ab\ becomes ab\\.
        /// </summary>
        private static string EscapeRegex(string value)
        {
            var text = value ?? string.Empty;
            var sb = new StringBuilder(text.Length + 8);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\')
                {
                    if (i + 1 < text.Length)
                    {
                        sb.Append(c).Append(text[++i]);
                    }
                    else
                    {
                        sb.Append("\\\\");
                    }
                }
                else if (c == '/')
                {
                    sb.Append("\\/");
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
