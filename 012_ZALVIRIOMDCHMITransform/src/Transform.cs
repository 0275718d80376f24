/*
 * Sends each incoming HTTP request to a service handler chosen by its exact request path. A static
 * constructor fills a case-insensitive table once per process, mapping each supported path to a
 * delegate that creates a service object and awaits one of its methods. Each handler receives the
 * request context, the HttpClient and the Route passed to InvokeAsync. A path that is not in the
 * table returns without calling any handler or writing a response.
 */
using APIProxy.Abstractions;
using APIProxy.Abstractions.Interfaces;
using ZALVIRIO.MDC.HMI.Transform.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVIRIO.MDC.HMI.Transform
{
    public class Transform : ITransform
    {
        /// <summary>
        /// Keys are request paths compared with OrdinalIgnoreCase, so "/login" and "/LOGIN" both
        /// select the "/Login" handler.
        /// </summary>
        private static readonly Dictionary<string, System.Func<Microsoft.AspNetCore.Http.HttpContext, System.Net.Http.HttpClient, Route, Task>> _caches;
        /// <summary>
        /// Runs once, before the first use of the type. Dictionary.Add throws on a duplicate key,
        /// and two paths that differ only in letter case count as duplicates, so such an entry
        /// would make the type fail to initialize.
        /// </summary>
        static Transform()
        {
            _caches = new Dictionary<string, System.Func<Microsoft.AspNetCore.Http.HttpContext, System.Net.Http.HttpClient, Route, Task>>(System.StringComparer.OrdinalIgnoreCase);
            // Each delegate constructs a new service instance on every call instead of reusing
            // one, and awaits its method so the returned task completes only when the handler
            // does.
            _caches.Add("/GetAllPermissions", async (context, httpClient, route) => await new Services.Permission().GetAllPermissionsAsync(context, httpClient, route));
            _caches.Add("/Login", async (context, httpClient, route) => await new Services.Permission().LoginAsync(context, httpClient, route));
            _caches.Add("/Logout", async (context, httpClient, route) => await new Services.Permission().LogoutAsync(context, httpClient, route));
            _caches.Add("/verifyPermission", async (context, httpClient, route) => await new Services.Permission().VerifyPermissionsAsync(context, httpClient, route));
            _caches.Add("/searchTopics",async (context, httpClient, route) => await new SearchTopicsService().SearchTopicsAsync(context, httpClient, route));
            // Matching is against the whole path string, so a multi-segment key like this one is
            // only chosen when the request path equals it exactly; there is no prefix or parameter
            // matching.
            _caches.Add("/history-trend/queryByInterval", async (context, httpClient, route) => await new Services.HDA().QueryByIntervalAsync(context, httpClient, route));
            _caches.Add("/writeTopicValue", async (context, httpClient, route) => await new Services.Topic().WriteVariableValue(context, httpClient, route));
            
            _caches.Add("/history-alarm/queryHistoryAlarm", async (context, httpClient, route) => await new Services.Alarm().QueryHistoryAlarmAsync(context, httpClient, route));
            _caches.Add("/realtime-alarm/subscribeAlarm", async (context, httpClient, route) => await new Services.Alarm().SubscribeAlarm(context, httpClient, route));
            _caches.Add("/realtime-alarm/subIDIsValid", async (context, httpClient, route) => await new Services.Alarm().SubIDIsValid(context, httpClient, route));
            _caches.Add("/realtime-alarm/getAllAlarmRecords", async (context, httpClient, route) => await new Services.Alarm().GetAllAlarmRecords(context, httpClient, route));
            _caches.Add("/realtime-alarm/ackedAlarm", async (context, httpClient, route) => await new Services.Alarm().AckedAlarm(context, httpClient, route));

            _caches.Add("/recipe/importRecipeFromHMI", async (context, httpClient, route) => await new Services.Recipe().ImportRecipeFromHMI(context, httpClient, route));
            _caches.Add("/recipe/exportRecipeToHMI", async (context, httpClient, route) => await new Services.Recipe().ExportRecipeToHMI(context, httpClient, route));
            _caches.Add("/recipe/addRecord", async (context, httpClient, route) => await new Services.Recipe().AddRecord(context, httpClient, route));
            _caches.Add("/recipe/getRecordValues", async (context, httpClient, route) => await new Services.Recipe().GetRecordValues(context, httpClient, route));
            _caches.Add("/recipe/removeRecord", async (context, httpClient, route) => await new Services.Recipe().RemoveRecord(context, httpClient, route));
            _caches.Add("/recipe/setRecordValues", async (context, httpClient, route) => await new Services.Recipe().SetRecordValues(context, httpClient, route));
            _caches.Add("/recipe/loadToTag", async (context, httpClient, route) => await new Services.Recipe().LoadToTag(context, httpClient, route));
            _caches.Add("/recipe/updateValueFromTag", async (context, httpClient, route) => await new Services.Recipe().UpdateValueFromTag(context, httpClient, route));
            _caches.Add("/recipe/getRecipeNames", async (context, httpClient, route) => await new Services.Recipe().GetRecipeNames(context, httpClient, route));
            _caches.Add("/project/getProjectName", async (context, httpClient, route) => await new Services.Project().GetProjectName(context, httpClient, route));
        }

        /// <summary>
        /// The lookup key is Request.Path.Value, which excludes the query string, so "/Login?x=1"
        /// still selects "/Login".
        /// </summary>
        public async Task InvokeAsync(Microsoft.AspNetCore.Http.HttpContext context, System.Net.Http.HttpClient httpClient, Route route)
        {
            // invoke function by path from caches
            if (_caches.TryGetValue(context.Request.Path.Value, out var func))
            {
                // The handler receives the same context, client and route, and is responsible for
                // producing the response.
                await func(context, httpClient, route);
            }

        }
    }
}
