/*
 * Holds one goods entry with Chinese and English names, net price and price as doubles, and a
 * currency string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class GoodsItem
    {
        public string goodNameCn { get; set; }
        public string goodNameEn { get; set; }
        public int? htsNumber { get; set; }
        public double? netPrice { get; set; }
        public double? price { get; set; }
        public string priceCurrency { get; set; }
    }
}
