using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using APIProxy.Abstractions;
using APIProxy.Abstractions.Models;
using APIProxy.Abstractions.Utils;
using Microsoft.AspNetCore.Http;

namespace ZALVIRIO.MDC.HMI.Transform.Services
{
    /// <summary>
    /// Relays a topic search (models, or the properties of one model) to the data service.
    /// </summary>
    public class SearchTopicsService
    {
        public async Task SearchTopicsAsync(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<SearchTopics>(context.Request.Body, JsonSerializerOptionsHelper.TransferOptions);

                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/SearchTopics"));

                // The search object is sent whole, with SearchMode by name.
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");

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
