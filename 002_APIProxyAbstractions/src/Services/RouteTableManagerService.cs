/*
 * Holds route tables in a concurrent dictionary keyed by Guid and resolves requests through the
 * injected route selector. A one-shot timer sweeps the cache every ten seconds and evicts tables
 * whose RefreshTime is more than five minutes from now. Each successful table query resets
 * RefreshTime, so tables stay cached while they are being used.
 */
using APIProxy.Abstractions.Interfaces;
using APIProxy.Abstractions.Models;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace APIProxy.Abstractions.Services
{
    public class RouteTableManagerService : IRouteTableManager
    {
        private readonly Timer _timer;
        private readonly IRouteSelector _routeSelector;

        private void TimerCallback(object state)
        {
            var expired = new List<Guid>();
            foreach(var item in _caches)
            {
                // Math.Abs also evicts tables whose RefreshTime lies more than five minutes in the
                // future.
                if (Math.Abs((item.Value.RefreshTime - DateTime.Now).TotalMinutes) > 5)
                {
                    expired.Add(item.Key);
                }
            }

            foreach(var key in expired)
            {
                _caches.TryRemove(key, out _);
            }
            // Period -1 makes the timer fire once, so re-arming here starts the next sweep ten
            // seconds after this one ends and sweeps never overlap.
            _timer.Change(10000, -1);
        }

        private readonly ConcurrentDictionary<Guid, RouteTable> _caches = new ConcurrentDictionary<Guid, RouteTable>();

        public RouteTableManagerService(IRouteSelector routeSelector)
        {
            _routeSelector = routeSelector;
            _timer = new Timer(TimerCallback, null, 10000, -1);
        }

        public void AddRoutes(RouteTable routeTable)
        {
            // A table registered under an existing Guid replaces the old one whole.
            _caches.AddOrUpdate(routeTable.Guid, routeTable, (g, r)=> {
                return routeTable;
            });
        }

        public bool DeleteRoutes(Guid guid)
        {
            return _caches.TryRemove(guid, out _);
        }

        public List<RouteTable> GetAll()
        {
            return _caches.Values.ToList();
        }

        public (bool Succeed, RouteTable RouteTable) QueryRouteTable(Guid guid)
        {
            if(_caches.TryGetValue(guid, out var routeTable))
            {
                routeTable.RefreshTime = DateTime.Now;
                return (true, routeTable);
            }
            return (false, null);
        }

        public (bool Succeed, Route Route) QueryRoute(Guid guid, HttpRequest httpRequest)
        {
            var result = QueryRouteTable(guid);
            if (result.Succeed)
            {
                var route = _routeSelector.Query(result.RouteTable, httpRequest);
                // Succeed is true even when the selector finds no route, so a null Route means a
                // known table without a match.
                return (true, route);
            }
            return (false, null);
        }
    }
}
