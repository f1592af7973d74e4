/*
 * Groups buyer, customer, token and tracking strings with nested consignee and consignor address,
 * delivery, logistics service and parcel-list objects, and has no behaviour of its own. The
 * numeric members are nullable, so an unset count, weight or flag stays null rather than becoming
 * zero.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class StasticsModel
    {
        public string businessSite { get; set; }
        public string buyerId { get; set; }
        public ConsigneeAddress consigneeAddress { get; set; }
        public ConsignorAddress consignorAddress { get; set; }
        public string customerCode { get; set; }
        public string customerNo { get; set; }
        public string customerToken { get; set; }
        public string dataSource { get; set; }
        public DeliverInfo deliverInfo { get; set; }
        public string electricAttribute { get; set; }
        public string goodsType { get; set; }
        public LogisticsServiceInfo logisticsServiceInfo { get; set; }
        public int? needBattery { get; set; }
        public string parcelLabel { get; set; }
        /// <summary>
        /// This list is stored apart from parcelPieces and sumWeight, and nothing here derives
        /// either total from it.
        /// </summary>
        public List<ParcelList> parcelList { get; set; }
        public int? parcelPieces { get; set; }
        public string remark { get; set; }
        public decimal? sumWeight { get; set; }
        public string supplyChainBizId { get; set; }
        public string trackingNo { get; set; }
    }
}
