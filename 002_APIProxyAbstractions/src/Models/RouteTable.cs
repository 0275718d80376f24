/*
 * A client's list of routes under a Guid, with registration and refresh timestamps.
 */
using System;
using System.Collections.Generic;

namespace APIProxy.Abstractions.Models
{
    public class RouteTable
    {
        public Guid Guid { get; set; }

        public string ClientAddress { get; set; }

        public DateTime RefreshTime { get; set; }

        public DateTime RegisterTime { get; set; }

        public List<Route> Routes { get; set; }
    }
}
