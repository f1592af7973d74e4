/*
 * Holds one waybill's accept-side contact and address fields, channel, weight, piece count and
 * goods list as a plain object for Newtonsoft.Json. Only WayBillNo carries a null-handling
 * attribute, so it alone is dropped from the JSON when it is null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MIROVIA.Services.LY.Model
{
    public class FBWayBillData
    {
        public string acceptCounty { get; set; }
        public string acceptCountyCode { get; set; }
        public string acceptMan { get; set; }
        public string acceptManAddress { get; set; }
        public string acceptManPhone { get; set; }
        public string acceptZipCode { get; set; }
        public string billCode { get; set; }
        public decimal? billWeight { get; set; }
        public string cargoType { get; set; }
        public string channelCode { get; set; }
        public string channelName { get; set; }
        public List<GoodsItem> goods { get; set; }
        public string orderId { get; set; }
        public int? pieceNumber { get; set; }
        /// <summary>
        /// 运单号（取面单用，推送时不发送）
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string WayBillNo { get; set; }
    }
}
