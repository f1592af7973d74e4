/*
 * Wraps the list of RouteInfo entries; the list is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class RouteResponse
    {
        public List<RouteInfo> routes { get; set; }
    }
}
