/*
 * Wraps a single logistics product code string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class LogisticsServiceInfo
    {
        public string logisticsProductCode { get; set; }
    }
}
