/*
 * Holds one sea-freight price row for a country and zone. It carries a fee model, a volume range,
 * a price, an add rate and a discount, and points to its list through MarinePriceListId.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 海运价目表明细
    /// </summary>
    public class MarinePriceListEntryModel
    {
        public long? Id { get; set; }
        public long? MarinePriceListId { get; set; }
        public long? CountryId { get; set; }
        public string CountryName { get; set; }
        public long? ZoneId { get; set; }
        public string ZoneName { get; set; }
        public decimal? FromVolume { get; set; }
        public int? VolumeWeight { get; set; }
        public string FeemodelId { get; set; }
        public string FeeModelName { get; set; }
        /// <summary>
        /// AddRate, Price and Discount are stored side by side, and how they combine into a charge
        /// is not decided in this class.
        /// </summary>
        public decimal? AddRate { get; set; }
        public decimal? Price { get; set; }
        public decimal? StartVolume { get; set; }
        public decimal? EndVolume { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        public decimal? Discount { get; set; }
    }
}
