/*
 * Holds one delivery order's line details as strings plus a nullable DeliverId. DeliveryDateInfo
 * and LineDeliveryDateInfo are separate strings, with no parsing or link between them.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送单路线信息
    /// </summary>
    public class DeliveryOrderLine
    {
        public long? DeliverId { get; set; }
        public string DeliveryDateInfo { get; set; }
        public string ExpressCompanyName { get; set; }
        public string ExpressNo { get; set; }
        public string LineDeliveryDateInfo { get; set; }
        public string PickUpTime { get; set; }
        public string SiteName { get; set; }
        public string SiteTel { get; set; }
    }
}
