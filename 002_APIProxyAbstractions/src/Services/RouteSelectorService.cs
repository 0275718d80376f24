using APIProxy.Abstractions.Interfaces;
using APIProxy.Abstractions.Models;
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;

namespace APIProxy.Abstractions.Services
{
    public class RouteSelectorService : IRouteSelector
    {
        public Route Query(RouteTable routeTable, HttpRequest httpRequest)
        {
            Route route = null;
            var upstreamMethod = RetriveUpstreamMethod(httpRequest);
            if (!string.IsNullOrWhiteSpace(upstreamMethod))
            {
                // Example: for /api/a?upstreamMethod=/b a route "/b" wins over "/api/a"; if
                // several routes share a template, the first in list order is taken.
                route = routeTable.Routes.FirstOrDefault(r => string.Equals(r.UpstreamPathTemplate, upstreamMethod, StringComparison.OrdinalIgnoreCase));
            }
            if (route == null)
            {
                var objectMethod = httpRequest.Path.Value;
                route = routeTable.Routes.FirstOrDefault(r => string.Equals(r.UpstreamPathTemplate, objectMethod, StringComparison.OrdinalIgnoreCase));
            }
            if (route == null)
            {
                route = routeTable.Routes.FirstOrDefault(r => r.UpstreamPathTemplate == "/*");
            }
            return route;
        }

        /// <summary>
        /// Returns the first upstreamMethod query value, or null when the parameter is absent or
        /// empty.
        /// </summary>
        private string RetriveUpstreamMethod(HttpRequest httpRequest)
        {
            string upstreamMethod = null;
            if (httpRequest.Query.TryGetValue("upstreamMethod", out var methods))
            {
                if (methods.Count > 0)
                {
                    upstreamMethod = methods[0];
                }
            }
            return upstreamMethod;
        }
    }
}
