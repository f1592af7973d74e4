/*
 * Describes one goods line in English and Chinese with a quantity, unit price and total price;
 * TotalPrice is stored, not computed here.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class GoodsDescription
    {
        public string Description { get; set; }
        public string DescriptionCN { get; set; }
        public int? Qty { get; set; }
        public decimal? TotalPrice { get; set; }
        public decimal? UnitPrice { get; set; }
    }
}
