/*
 * Describes the header of a customer air price list: name, scheme, shipping channel, currency,
 * volumetric settings and status, with per-country or per-zone rows in EntityCollection.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 空运价目表
    /// </summary>
    public class AirPriceListModel
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public long? SchemeId { get; set; }
        public long? ShippingChannelId { get; set; }
        public string shippingChannelName { get; set; }
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public string Sysmbol { get; set; }
        /// <summary>
        /// Held as int? here, so a fractional ratio cannot be stored, unlike the decimal CalRadio
        /// in AirVolumeRule.
        /// </summary>
        public int? CalRadio { get; set; }
        public string ChargingMode { get; set; }
        public decimal? FreeWeight { get; set; }
        public string Remarks { get; set; }
        public string ForbidStatus { get; set; }
        public long? CreaterId { get; set; }
        public DateTime? CreateDate { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        public List<AirPriceListEntryModel> EntityCollection { get; set; }
    }
}
