/*
 * Reads the project name by posting a one-element array holding the tag name Tag.ProjectName to
 * the downstream IO/ReadTag path, then answers 200 and streams the downstream reply back.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using APIProxy.Abstractions;
using APIProxy.Abstractions.Utils;
using Microsoft.AspNetCore.Http;
using ZALVIRIO.MDC.HMI.Transform.Entities;
namespace ZALVIRIO.MDC.HMI.Transform.Services
{
    public class Project
    {
        /// <summary>
        /// Serialized as the request body ["Tag.ProjectName"]; nothing from the incoming request is
        /// read.
        /// </summary>
        public const string ProjectFullName = "Tag.ProjectName";
        public async Task GetProjectName(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {

                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/IO/ReadTag"));

                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { ProjectFullName }), Encoding.UTF8, "application/json");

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
