/*
 * Flat data row for a marine cost price list entry, linking a channel and supplier by id, number
 * and name.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 海运成本价目表视图
    /// </summary>
    public class V_MarineCostPriceListModel
    {
        public long? Id { get; set; }
        public long? ChannelId { get; set; }
        public string ChannelNumber { get; set; }
        public string ChannelName { get; set; }
        public string SupplierName { get; set; }
        public string SupplierNumber { get; set; }
        public string Remarks { get; set; }
        /// <summary>
        /// ForbidStatus is plain text; no allowed values are enforced here.
        /// </summary>
        public string ForbidStatus { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? ModifyDate { get; set; }
    }
}
