/*
 * Holds one route entry: a message, an action string and a routedAt value.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class RouteInfo
    {
        public string message { get; set; }
        public string routedAction { get; set; }
        /// <summary>
        /// Non-nullable long, so it reads 0 when unset.
        /// </summary>
        public long routedAt { get; set; }
    }
}
