using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using APIProxy.Abstractions;
using APIProxy.Abstractions.Models.Permission;
using APIProxy.Abstractions.Utils;
using Microsoft.AspNetCore.Http;

namespace ZALVIRIO.MDC.HMI.Transform.Services
{
    /// <summary>
    /// Relays login, logout and permission calls to the data service's permission endpoints as
    /// positional JSON arrays.
    /// </summary>
    public class Permission
    {
        /// <summary>
        /// Takes no input; the request body is not read at all.
        /// </summary>
        public async Task GetAllPermissionsAsync(HttpContext context, HttpClient httpClient, Route route)
        {
            await SendAsync(context, httpClient, route, "GetAllPermissions", new object[] { });
        }

        public async Task LoginAsync(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<Login>(context.Request.Body, JsonSerializerOptionsHelper.TransferOptions);
                await SendAsync(context, httpClient, route, "Login", new object[] { request.Name, request.Passwd });
            }
            catch (Exception)
            {
            }
        }

        public async Task LogoutAsync(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<UserToken>(context.Request.Body, JsonSerializerOptionsHelper.TransferOptions);
                await SendAsync(context, httpClient, route, "Logout", new object[] { request.Token });
            }
            catch (Exception)
            {
            }
        }

        public async Task VerifyPermissionsAsync(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<VerifyPermissions>(context.Request.Body, JsonSerializerOptionsHelper.TransferOptions);
                await SendAsync(context, httpClient, route, "VerifyPermissions", new object[] { request.Permissions, request.Token });
            }
            catch (Exception)
            {
            }
        }

        private async Task SendAsync(HttpContext context, HttpClient httpClient, Route route, string method, object[] args)
        {
            try
            {
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Permission/" + method));

                transferRequest.Content = new StringContent(JsonSerializer.Serialize(args), Encoding.UTF8, "application/json");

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
