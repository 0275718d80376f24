/*
 * Relays an interval history query: reads a QueryByInterval body with TransferOptions, posts its
 * fields as a positional JSON array to HDA/QueryByInterval under the route's downstream address,
 * then answers 200 and streams the downstream body back. Exceptions are caught and the method
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using APIProxy.Abstractions;
using APIProxy.Abstractions.Models;
using APIProxy.Abstractions.Models.History;
using APIProxy.Abstractions.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using ZALVIRIO.MDC.HMI.Transform.Entities;

namespace ZALVIRIO.MDC.HMI.Transform.Services
{
    public class HDA
    {

        private Dictionary<string, Object> ToDic(IQueryCollection query)
        {
            var result = new Dictionary<string, Object>();

            foreach (var key in query)
            {
                result[key.Key] = key.Value[0];
            }

            return result;
        }

        public async Task QueryByIntervalAsync(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<QueryByInterval>(context.Request.Body, JsonSerializerOptionsHelper.TransferOptions);

                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/HDA/QueryByInterval"));

                // Eight slots in fixed order: Topics, StartTime, EndTime, Aggregate, Interval,
                // TimeUnit, MaxCount, IsDesc; inserting or swapping a field moves every later
                // value into the wrong position for the downstream reader.
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.Topics, request.StartTime, request.EndTime, request.Aggregate, request.Interval, request.TimeUnit, request.MaxCount, request.IsDesc }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                // Status is set before the body starts streaming.
                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }

        }
    }
}
