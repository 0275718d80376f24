/*
 * Relays recipe operations to the downstream data service. Each method reads a request-body model
 * where it needs input, copies chosen fields into a positional JSON array, posts it to a matching
 * Recipe path under route.DownstreamAddress, then answers 200 and streams the downstream body
 * back. Several methods share models: RemoveRecord, LoadToTag and UpdateValueFromTag read the
 * GetRecordValues shape, and SetRecordValues reads the AddRecord shape. Methods keep no state
 * between calls, and exceptions are caught inside each method.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using APIProxy.Abstractions;
using APIProxy.Abstractions.Models.Recipe;
using APIProxy.Abstractions.Utils;
using Microsoft.AspNetCore.Http;

namespace ZALVIRIO.MDC.HMI.Transform.Services
{
    public class Recipe
    {
         public async Task ImportRecipeFromHMI(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                // Default options: body property names must match ImportRecipe's member names in
                // exact case, or those members stay at their defaults.
                var request = await JsonSerializer.DeserializeAsync<ImportRecipe>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Recipe/ImportRecipeFromHMI"));

                // Content is the single argument; if Content is the string "abc", the body is
                // ["abc"].
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.Content }), Encoding.UTF8, "application/json");
                var result = await httpClient.SendAsync(transferRequest);

                // The status is fixed before streaming because it cannot change once body bytes
                // are sent; the downstream status is not passed on.
                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }

        }

        public async Task ExportRecipeToHMI(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<RecipePath>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Recipe/ExportRecipeToHMI"));

                // Only RecipeFullName is forwarded, as a one-element array.
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.RecipeFullName }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }

        public async Task AddRecord(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<AddRecord>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Recipe/AddRecord"));

                // Four positional slots: recipe name, record name, Values, Description;
                // SetRecordValues sends the first three in the same order.
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.RecipeFullName, request.RecordName, request.Values, request.Description }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }

        public async Task GetRecordValues(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                var request = await JsonSerializer.DeserializeAsync<GetRecordValues>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Recipe/GetRecordValues"));

                // Two slots, recipe name then record name; RemoveRecord, LoadToTag and
                // UpdateValueFromTag send the same pair in the same order.
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.RecipeFullName, request.RecordName }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }

        public async Task RemoveRecord(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                // Reads the GetRecordValues model because only RecipeFullName and RecordName are
                // needed; changing that model also changes what this call accepts.
                var request = await JsonSerializer.DeserializeAsync<GetRecordValues>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Recipe/RemoveRecord"));

                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.RecipeFullName, request.RecordName }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }

        public async Task SetRecordValues(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                // Reads the AddRecord model, so a Description in the body is accepted but not
                // forwarded.
                var request = await JsonSerializer.DeserializeAsync<AddRecord>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Recipe/SetRecordValues"));

                // Description is left out, so this array has three slots where AddRecord's has
                // four.
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.RecipeFullName, request.RecordName, request.Values }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }

        public async Task LoadToTag(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                // Shares the GetRecordValues model and two-slot body with GetRecordValues; only
                // the downstream path differs.
                var request = await JsonSerializer.DeserializeAsync<GetRecordValues>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Recipe/LoadToTag"));

                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.RecipeFullName, request.RecordName }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }

        public async Task UpdateValueFromTag(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {
                // Same model and body as LoadToTag; only the path is different.
                var request = await JsonSerializer.DeserializeAsync<GetRecordValues>(context.Request.Body);
                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Recipe/UpdateValueFromTag"));

                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { request.RecipeFullName, request.RecordName }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }
        public async Task GetRecipeNames(HttpContext context, HttpClient httpClient, Route route)
        {
            try
            {

                var transferRequest = new HttpRequestMessage(HttpMethod.Post, UrlHelper.Combine(route.DownstreamAddress, "dataservice/webapi/Recipe/GetRecipeNames"));

                // Takes no input: the request body is never read and the posted body is the empty
                // array [].
                transferRequest.Content = new StringContent(JsonSerializer.Serialize(new object[] { }), Encoding.UTF8, "application/json");

                var result = await httpClient.SendAsync(transferRequest);

                context.Response.StatusCode = (int)HttpStatusCode.OK;

                // The names come back in whatever form the downstream writes; nothing here parses
                // them.
                await result.Content.CopyToAsync(context.Response.Body);
            }
            catch (Exception)
            {
            }
        }
       
    }
}
