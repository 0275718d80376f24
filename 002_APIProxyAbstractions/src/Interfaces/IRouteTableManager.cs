/*
 * Contract for keeping route tables keyed by Guid and resolving a request to a route; the query
 * methods return a success flag alongside the result.
 */
using APIProxy.Abstractions.Models;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;

namespace APIProxy.Abstractions.Interfaces
{
    public interface IRouteTableManager
    {
        List<RouteTable> GetAll();

        void AddRoutes(RouteTable routeTable);

        bool DeleteRoutes(Guid guid);

        (bool Succeed, RouteTable RouteTable) QueryRouteTable(Guid guid);

        (bool Succeed, Route Route) QueryRoute(Guid guid, HttpRequest httpRequest);
    }
}
