/*
 * Describes one weight-band row of an air cost price list, held in the EntityCollection of
 * AirCostPriceListModel, with a fee model, a price and a unit weight for the band.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 空运成本价目表明细
    /// </summary>
    public class AirCostPriceListEntryModel
    {
        public long? Id { get; set; }
        public long? AirPriceListId { get; set; }
        public decimal? FromWeight { get; set; }
        public decimal? EndWeight { get; set; }
        public string FeemodelId { get; set; }
        public string FeeModelName { get; set; }
        public decimal? Price { get; set; }
        public decimal? UnitWeight { get; set; }
        /// <summary>
        /// IsFirstWeight is a nullable number and IsFirstWeightName a separate string; nothing here
        /// keeps the two in step, so both must be set together.
        /// </summary>
        public int? IsFirstWeight { get; set; }
        public string IsFirstWeightName { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
    }
}
