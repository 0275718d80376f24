/*
 * Runs an HTTP listener for the WebAPI link and maps each request path under its prefix to an
 * action on the current project. Start opens the listener, subscribes to the alarm servers' change
 * events and loops accepting requests, each handled on its own task. Handle passes the path and
 * the JSON body to Invoke. Invoke serves the built-in routes (tag read and write, topic search,
 * alarm subscriptions) and otherwise calls a project command method chosen by reflection. The
 * result goes back as JSON.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.DataService.WebAPI
{
    /// <summary>
    /// 数据格式
    /// </summary>
    public enum DataFormatter
    {
        Json,
        Xml
    }

    /// <summary>
    /// WebAPI 链路：每个数据服务都有一个，不能删除。启用时在 http://Ip:Port/dataservice/webapi/ 上
    /// 接收 POST（参数为 JSON 数组），交给项目的命令对象
    /// </summary>
    public class WebApiLink : DataLink
    {
        private HttpListener _listener;

        /// <summary>
        /// 报警订阅 ID → 自上次读取以来产生或恢复的报警
        /// </summary>
        private readonly AlarmSubscriptions _alarmChanges = new AlarmSubscriptions();

        /// <summary>
        /// Holds the last alarm subscription ID handed out. It is incremented atomically because
        /// requests run on parallel tasks.
        /// </summary>
        private long _lastSubscribeId;

        public WebApiLink()
        {
            Name = "WebAPI";
            LinkConfig = new WebApiConfig();
        }

        public override bool Start()
        {
            var config = (WebApiConfig)LinkConfig;
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add("http://" + config.Ip + ":" + config.Port + "/dataservice/webapi/");
                _listener.Start();
            }
            catch (Exception ex)
            {
                Logger.Error("WebAPI 启动失败：" + ex.Message);
                _listener = null;
                return false;
            }
            // Only the alarm servers present at start are subscribed, so one added later reports
            // no changes here.
            ServerHostManager.GetServerHost().Project?.PlugIns.OfType<AlarmServer>().ToList().ForEach(a => a.AlarmChanged += _alarmChanges.OnAlarmChanged);
            // A local copy lets the loop keep its own listener after Stop sets the field to null.
            var listener = _listener;
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var context = await listener.GetContextAsync();
                        // Each request runs on its own task, so a slow command does not hold up
                        // accepting the next one.
                        _ = Task.Run(() => Handle(context));
                    }
                    catch (Exception)
                    {
                    }
                }
            });
            Logger.Info("WebAPI 已启动：" + config.Ip + ":" + config.Port);
            return true;
        }

        public override bool Stop()
        {
            _listener?.Close();
            _listener = null;
            // Unsubscribes from the alarm servers present now, then drops all subscriptions and
            // their pending changes.
            ServerHostManager.GetServerHost().Project?.PlugIns.OfType<AlarmServer>().ToList().ForEach(a => a.AlarmChanged -= _alarmChanges.OnAlarmChanged);
            _alarmChanges.Clear();
            return true;
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                // The route is the path after the prefix, with slashes trimmed from both ends:
                // "/dataservice/webapi/IO/ReadTag/" gives "IO/ReadTag".
                var route = context.Request.Url.AbsolutePath.Substring("/dataservice/webapi/".Length).Trim('/');
                // An empty or blank body means no arguments. A body that is not JSON throws, which
                // gives status 500.
                var found = Invoke(route, string.IsNullOrWhiteSpace(body) ? null : JToken.Parse(body), out var result);
                response.StatusCode = found ? 200 : 404;
                // An unknown route gets 404 with an empty body. A null result is written as the
                // JSON literal null.
                var bytes = Encoding.UTF8.GetBytes(found ? JsonConvert.SerializeObject(result) : "");
                response.ContentType = "application/json; charset=utf-8";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Logger.Error("WebAPI 调用失败：" + ex.Message);
                response.StatusCode = 500;
            }
            response.Close();
        }

        /// <summary>
        /// IO/ReadTag 与 WriteTagValue 直接读写项目变量；其余 "控制器/方法" 调用项目命令 "控制器Command" 的同名方法
        /// </summary>
        private bool Invoke(string route, JToken body, out object result)
        {
            result = null;
            var project = ServerHostManager.GetServerHost().Project;
            if (project == null)
            {
                return false;
            }
            if (route == "IO/ReadTag")
            {
                // The body is an array whose first element is the tag's full name, for example
                // ["Tag.T1"]. An unknown name or an object that is not a tag returns null with
                // status 200.
                var name = body?[0]?.ToObject<string>();
                result = name != null && project.Objects.TryGetValue(name, out var obj) && obj is ITag tag ? tag.Value : null;
                return true;
            }
            if (route == "WriteTagValue")
            {
                // The body is an object with Key and Value. Only a plain JSON value is taken, so
                // an array or object Value arrives as null. The status stays 200; the outcome is
                // in the returned text.
                result = WriteTagValue(project.Objects, (string)body?["Key"], (body?["Value"] as JValue)?.Value);
                return true;
            }
            if (route == "SearchTopics")
            {
                // 与 HMI 设计器相同：Models 列出 IO 实体；否则 ModelId 以 "IO" 开头的查 IOCommand，其余查 TagCommand
                var modelId = (string)body?["ModelId"] ?? "";
                if ((string)body?["SearchMode"] == "Models")
                {
                    return Call(project, "IOCommand", "SearchEntities", new object[0], out result);
                }
                return Call(project, modelId.StartsWith("IO") ? "IOCommand" : "TagCommand", "SearchProperties",
                    new object[] { modelId, (int?)body?["StartPosition"] ?? 0, (int?)body?["MaxSize"] ?? 0 }, out result);
            }
            // An unknown alarm action falls through to the generic lookup below, which looks for
            // an "AlarmCommand".
            if (route.StartsWith("Alarm/") && InvokeAlarm(project, route.Substring("Alarm/".Length), body as JArray, out result))
            {
                return true;
            }
            var parts = route.Split('/');
            // Example: the route "Tag/GetValue" looks for the command "TagCommand". A route with
            // more or fewer than two parts gets 404.
            if (parts.Length != 2 || !project.Commands.TryGetValue(parts[0] + "Command", out var command))
            {
                return false;
            }
            var args = body as JArray ?? new JArray();
            // Methods are told apart only by name and parameter count, and the first public match
            // is used. A body that is not an array counts as zero arguments.
            var method = command.GetType().GetMethods().FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Length == args.Count);
            if (method == null)
            {
                return false;
            }
            // Each JSON element is converted to its parameter's type by position. A failed
            // conversion, or an exception inside the method, gives status 500.
            result = method.Invoke(command, method.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray());
            return true;
        }

        /// <summary>
        /// 与网关相同：SubscribeAlarm 得到订阅 ID，GetAllAlarmRecords 取其上次读取以来的报警变化（首次为尚未恢复的报警）
        /// </summary>
        private bool InvokeAlarm(IProject project, string action, JArray args, out object result)
        {
            result = null;
            switch (action)
            {
                case "SubscribeAlarm":
                    var id = Interlocked.Increment(ref _lastSubscribeId);
                    _alarmChanges.Add(id, project.PlugIns.OfType<AlarmServer>().SelectMany(a => a.AlarmRecords));
                    result = id;
                    return true;
                case "SubIDIsValid":
                    // The ID comes from the first array element, so a missing or empty array makes
                    // the request fail with status 500.
                    result = _alarmChanges.Contains((long)args[0]);
                    return true;
                case "GetAllAlarmRecords":
                    result = _alarmChanges.Take((long)args[0]);
                    return true;
            }
            return false;
        }

        private static bool Call(IProject project, string commandName, string methodName, object[] args, out object result)
        {
            result = null;
            var method = project.Commands.TryGetValue(commandName, out var command) ? command.GetType().GetMethod(methodName) : null;
            if (method == null)
            {
                return false;
            }
            result = method.Invoke(command, args);
            return true;
        }

        /// <summary>
        /// "True;变量名" 写入成功，否则 "False;原因"；IO 变量的值交给其设备写出
        /// </summary>
        public static string WriteTagValue(IDictionary<string, IBaseObject> objects, string key, object value)
        {
            // The key must name a tag. Any other kind of object is reported as not existing.
            if (key == null || !objects.TryGetValue(key, out var obj) || !(obj is ITag tag))
            {
                return "False;变量不存在：" + key;
            }
            if (tag.IsReadOnly)
            {
                return "False;变量只读：" + key;
            }
            try
            {
                // Convertible values are changed to the tag's value type; for example, JSON
                // integer 1 becomes true for a boolean tag. A failed conversion is reported as
                // "False;" with the exception message.
                value = value is IConvertible && tag.ValueType != null ? Convert.ChangeType(value, tag.ValueType) : value;
                // RequestWrite is looked up by name on the parent's runtime type. Any parent with
                // such a method receives the tag and value instead of a direct set.
                var requestWrite = tag.Parent?.GetType().GetMethod("RequestWrite");
                if (requestWrite != null)
                {
                    requestWrite.Invoke(tag.Parent, new[] { tag, value });
                }
                else
                {
                    tag.Value = value;
                }
                return "True;" + key;
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions thrown by RequestWrite, so the inner exception's
                // message is reported.
                return "False;" + (ex.InnerException ?? ex).Message;
            }
        }
    }

    public class WebApiConfig : BaseLinkConfig
    {
        public override string DevType
        {
            get { return "ZALVIRIO.SCADA.DataServiceConfig.View.WebApiView,ZALVIRIO.SCADA.DataServiceConfig.dll"; }
        }

        public string Ip { get; set; } = "127.0.0.1";

        /// <summary>
        /// 端口：默认 7666，可选 7777～7888
        /// </summary>
        public int Port { get; set; } = 7666;

        /// <summary>
        /// DataFormatter 的名称
        /// </summary>
        public string Formatter { get; set; } = nameof(DataFormatter.Json);
    }
}
