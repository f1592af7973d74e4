/*
 * Holds one item line with two description strings, a SKU, and a quantity and unit price as
 * nullable decimals.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class KerryWayBillInvoices
    {
        public string description { get; set; }
        public string description_origin_language { get; set; }
        public decimal? quantity { get; set; }
        public string sku { get; set; }
        public decimal? unit_price { get; set; }
    }
}
