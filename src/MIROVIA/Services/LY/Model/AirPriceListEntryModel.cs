/*
 * Describes one price row of a customer air price list, held in AirPriceListModel.EntityCollection
 * and keyed by country or zone plus a FromWeight to EndWeight band, with price, unit weight and
 * tax rate.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 空运价目表明细
    /// </summary>
    public class AirPriceListEntryModel
    {
        public long? Id { get; set; }
        public long? AirPriceListId { get; set; }
        public long? CountryId { get; set; }
        public string CountryName { get; set; }
        public long? ZoneId { get; set; }
        public string ZoneName { get; set; }
        public decimal? FromWeight { get; set; }
        public decimal? EndWeight { get; set; }
        public string FeemodelId { get; set; }
        public string FeeModelName { get; set; }
        public decimal? Price { get; set; }
        public decimal? UnitWeight { get; set; }
        public int? IsFirstWeight { get; set; }
        public string IsFirstWeightName { get; set; }
        public decimal? TaxRate { get; set; }
        /// <summary>
        /// The property name is used exactly as written; unlike Price and TaxRate it is a string,
        /// so it must be parsed before any arithmetic.
        /// </summary>
        public string 处理费 { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
    }
}
