/*
 * Holds a parcel's dimensions, quantity and volume, plus record ids, and inherits shared fields
 * from BaseModel.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 包裹体积
    /// </summary>
    public class ParcelVModel : BaseModel
    {
        public long? CreaterId { get; set; }
        public decimal? Height { get; set; }
        public long? Id { get; set; }
        /// <summary>
        /// Holds several ids as strings, alongside the single nullable numeric Id.
        /// </summary>
        public List<string> IdCollection { get; set; }
        public decimal? Length { get; set; }
        public long? ModifierId { get; set; }
        public string ParcelNO { get; set; }
        /// <summary>
        /// QTY is a decimal, not an integer, so fractional quantities can be stored.
        /// </summary>
        public decimal? QTY { get; set; }
        public string Remarks { get; set; }
        public long? StaffId { get; set; }
        public string Tag { get; set; }
        /// <summary>
        /// Volume is stored apart from Length, Width and Height, and nothing here keeps them
        /// consistent.
        /// </summary>
        public decimal? Volume { get; set; }
        public decimal? Width { get; set; }
    }
}
