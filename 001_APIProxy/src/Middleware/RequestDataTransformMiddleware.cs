/*
 * Forwards requests that carry a GUID in the app-id header to a backend route found by the route
 * table manager. For a matched route, it gets a transform for that route's proxy strategy and lets
 * it handle the call with a new HttpClient. The rest of the pipeline then runs only if the
 * transform has not started the response. Requests with no parseable app-id, or with no matching
 * route, go straight to the next middleware.
 */
using APIProxy.Abstractions;
using APIProxy.Abstractions.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace APIProxy.Middleware
{
    public class RequestDataTransformMiddleware
    {

        private readonly RequestDelegate _next;
        private readonly IHttpClientFactory _clientFactory;
        private readonly IRouteTableManager _routeTableManager;
        private readonly ITransformGenerator _transformGenerator;

        public RequestDataTransformMiddleware(RequestDelegate next, IHttpClientFactory httpClientFactory,
            IRouteTableManager routeTableManager,
            ITransformGenerator transformGenerator)
        {
            _next = next;
            _clientFactory = httpClientFactory;
            _routeTableManager = routeTableManager;
            _transformGenerator = transformGenerator;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // A missing header gives an empty array, so Any() fails and the call passes on. With
            // several values, only the first is parsed, and a non-GUID value such as "abc" also
            // passes on.
            string[] value = context.Request.Headers["app-id"];
            if (value.Any() && Guid.TryParse(value[0], out Guid guid))
            {
                var queryRouteResult = _routeTableManager.QueryRoute(guid, context.Request);
                // A table that is not (or no longer) registered, or that has no route for this
                // call, leaves the call to the proxy's own endpoints, like a call without app-id.
                if (queryRouteResult.Succeed && queryRouteResult.Route != null)
                {
                    var route = queryRouteResult.Route;
                    // The client is disposed only after the transform and any later middleware
                    // finish.
                    using (HttpClient client = _clientFactory.CreateClient())
                    {
                        ITransform transform = _transformGenerator.CreateTransform(route.ProxyStrategy);
                        await transform.InvokeAsync(context, client, route);
                        // 如果没有指定路由可能会错
                        if (!context.Response.HasStarted) { 
                            // Once the transform has begun the response, later middleware is
                            // skipped, because it could no longer change headers that are already
                            // sent.
                            await _next(context);
                        }
                    }
                }
                else
                {
                    await _next(context);
                }
            }
            else
            {
                await _next(context);
            }
        }
    }


    public static class RequestDataTransformMiddlewareExtensions
    {
        public static Microsoft.AspNetCore.Builder.IApplicationBuilder UseRequestDataTransformMiddleware
            (this Microsoft.AspNetCore.Builder.IApplicationBuilder builder)
        {
            // The constructor's other arguments are resolved from the application's services when
            // the pipeline is built.
            return builder.UseMiddleware<RequestDataTransformMiddleware>();
        }
    }
}
