/*
 * Holds one row of a sea-freight cost list, pointing to its parent through MarinePriceListId, with
 * a price for a volume range.
 */
using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 海运成本价目表明细
    /// </summary>
    public class MarineCostPriceListEntryModel
    {
        public long? Id { get; set; }
        public long? MarinePriceListId { get; set; }
        public decimal? FromVolume { get; set; }
        public int? VolumeWeight { get; set; }
        public decimal? Price { get; set; }
        /// <summary>
        /// StartVolume and EndVolume bound the row's range. Nothing here checks that the start is
        /// below the end or that rows do not overlap.
        /// </summary>
        public decimal? StartVolume { get; set; }
        public decimal? EndVolume { get; set; }
        public long? CreaterId { get; set; }
        public long? ModifierId { get; set; }
        public DateTime? ModifyDate { get; set; }
        public string Remarks { get; set; }
    }
}
