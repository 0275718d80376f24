/*
 * Defines how one route is picked from a route table for an incoming request.
 */
using APIProxy.Abstractions.Models;
using Microsoft.AspNetCore.Http;

namespace APIProxy.Abstractions.Interfaces
{
    public interface IRouteSelector
    {
        Route Query(RouteTable routeTable, HttpRequest httpRequest);
    }
}
