/*
 * Holds one row of a cost price view: channel and supplier identifiers, ratio and charging mode,
 * free weight, status and timestamps. CalRadio is a string here while TryFreight holds CalRadio as
 * a decimal, so copying between the two needs parsing.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 空运成本价目表视图
    /// </summary>
    public class V_AirCostPriceListModel
    {
        public long? Id { get; set; }
        public long? ChannelId { get; set; }
        public string ChannelNumber { get; set; }
        public string ChannelName { get; set; }
        public string SupplierName { get; set; }
        public string SupplierNumber { get; set; }
        public string CalRadio { get; set; }
        public string ChargingMode { get; set; }
        public decimal? FreeWeight { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? ModifyDate { get; set; }
    }
}
