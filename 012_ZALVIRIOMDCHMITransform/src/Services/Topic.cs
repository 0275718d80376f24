/*
 * Forwards a tag write: reads a Key/Value body with TransferOptions, re-serializes the whole
 * object with default options, posts it to WriteTagValue downstream, answers 200 and streams the
 * reply back. There is no try/catch here, so exceptions reach the caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using APIProxy.Abstractions;
using APIProxy.Abstractions.Utils;
using global::ZALVIRIO.MDC.HMI.Transform.Models;
using Microsoft.AspNetCore.Http;

namespace ZALVIRIO.MDC.HMI.Transform.Services
{
    public class Topic
    {
        public async Task WriteVariableValue(HttpContext context, HttpClient httpClient, Route route)
        {
            WriteTopicValue writeTopicValue = await JsonSerializer.DeserializeAsync<WriteTopicValue>(context.Request.Body, JsonSerializerOptionsHelper.TransferOptions);

            var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/WriteTagValue"));

            // Sent as an object, not an array, for example {"Key":"a","Value":1}; Value keeps the
            // JSON it was read with.
            transferRequest.Content = new StringContent(JsonSerializer.Serialize(writeTopicValue), Encoding.UTF8, "application/json");

            HttpResponseMessage result = await httpClient.SendAsync(transferRequest);

            context.Response.StatusCode = (int)HttpStatusCode.OK;

            await result.Content.CopyToAsync(context.Response.Body);
        }
    }
}
