/*
 * Holds one dimension and weight line of a parcel, linked to the parcel by ExpressId and
 * ExpressNO, with its own Id and a FormNO.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递体积明细
    /// </summary>
    public class ExpressVModel
    {
        public long? ExpressId { get; set; }
        public string ExpressNO { get; set; }
        public string FormNO { get; set; }
        public decimal? Height { get; set; }
        public long? Id { get; set; }
        public decimal? Length { get; set; }
        /// <summary>
        /// QTY is an int here, unlike the decimal QTY of ExpressPModel, so this line cannot hold a
        /// fractional count.
        /// </summary>
        public int? QTY { get; set; }
        public decimal? UnitWeight { get; set; }
        public decimal? Volume { get; set; }
        public decimal? Weight { get; set; }
        public decimal? Width { get; set; }
    }
}
