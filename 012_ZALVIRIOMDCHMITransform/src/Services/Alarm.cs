/*
 * Relays alarm calls from the incoming HTTP request to a downstream data service. Each method
 * reads its arguments from the request body JSON, repacks them as a positional JSON array, posts
 * that array to a fixed path under route.DownstreamAddress, then answers 200 and streams the
 * downstream body back. The methods share no state; the HttpClient and Route are passed in on
 * every call. Exceptions are caught inside each method, which then returns.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using APIProxy.Abstractions.Models.Alarm;
using Microsoft.AspNetCore.Http;
using ZALVIRIO.MDC.HMI.Transform.Entities;
using APIProxy.Abstractions;
using APIProxy.Abstractions.Utils;
using APIProxy.Abstractions.Models;
using APIProxy.Abstractions.Models.History;

namespace ZALVIRIO.MDC.HMI.Transform.Services
{
    public class Alarm
    {
        public async Task QueryHistoryAlarmAsync(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                // Read with TransferOptions, unlike SubIDIsValid, GetAllAlarmRecords and
                // AckedAlarm, which use default options and so match property names only in exact
                // case.
                var request = await JsonSerializer.DeserializeAsync<QueryAlarmRecord>(context.Request.Body, JsonSerializerOptionsHelper.TransferOptions);

                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Alarm/QueryAlarmRecord"));

                // The array is positional: StartTime, EndTime, Filter, MaxCount, IsDesc, so
                // reordering the list changes which value lands in each argument slot.
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.StartTime, request.EndTime, request.Filter, request.MaxCount, request.IsDesc }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                // Set before the body is copied, because the status can no longer change once body
                // bytes are written; 200 is sent whatever status the downstream returned.
                context.Response.StatusCode = (int)HttpStatusCode.OK;

                // Streams the downstream body through as it is, without parsing or re-encoding it.
                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }

        }

        public async Task SubscribeAlarm(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {

                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Alarm/SubscribeAlarm"));

                // Takes no arguments, so the posted body is the empty JSON array [].
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }

        }

        public async Task SubIDIsValid(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<AlarmID>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Alarm/SubIDIsValid"));

                // Convert.ToInt64 gives 0 for a missing ID and throws on a non-numeric one; the
                // exception is swallowed below, nothing is answered, and the call goes on to the
                // proxy's own endpoints (404).
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { Convert.ToInt64(request.ID) }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }

        public async Task GetAllAlarmRecords(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<AlarmID>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Alarm/GetAllAlarmRecords"));

                // Same 64-bit conversion of ID as SubIDIsValid, giving a one-element array such as
                // [42].
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { Convert.ToInt64(request.ID) }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }

        public async Task AckedAlarm(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<AckedAlarm>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Alarm/AckedAlarm"));

                // KeyValues is the array's only element, so whatever it serializes to is nested
                // one level inside the outer array.
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.KeyValues }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }
    }
}
