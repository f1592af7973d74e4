/*
 * Holds a sea-freight cost list header for one channel and supplier, with a status, audit fields
 * and its rows in EntityCollection.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 海运成本价目表
    /// </summary>
    public class MarineCostPriceListModel
    {
        public long? Id { get; set; }
        public long? ChannelId { get; set; }
        public string ChannelNumber { get; set; }
        public string ChannelName { get; set; }
        public string SupplierName { get; set; }
        public string SupplierNumber { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public long? CreaterId { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        /// <summary>
        /// Each row in EntityCollection points to its list through MarinePriceListId, and this
        /// class neither sets nor checks that link.
        /// </summary>
        public List<MarineCostPriceListEntryModel> EntityCollection { get; set; }
    }
}
