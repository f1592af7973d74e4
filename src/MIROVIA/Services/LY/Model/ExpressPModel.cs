/*
 * Holds one product line of an express parcel: the parcel ID it belongs to, the product name, a
 * quantity and a unit price.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递商品
    /// </summary>
    public class ExpressPModel
    {
        /// <summary>
        /// 快递ID
        /// </summary>
        public long? ExpressId { get; set; }
        public string ProductName { get; set; }
        public decimal? QTY { get; set; }
        public decimal? UnitPrice { get; set; }
    }
}
