/*
 * One invoice line: HS code, SKU fields, item and transaction IDs, title, material, piece count,
 * weight, and amount with its currency.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class YellowDuckInvoiceModel
    {
        public string hs_code { get; set; }
        /// <summary>
        /// The amount is held as a string, unlike the nullable decimal weight.
        /// </summary>
        public string invoice_amount { get; set; }
        public string invoice_currency { get; set; }
        public string invoice_material { get; set; }
        public long? invoice_pcs { get; set; }
        public string invoice_title { get; set; }
        public decimal? invoice_weight { get; set; }
        public string item_id { get; set; }
        public string item_transactionid { get; set; }
        public string sku { get; set; }
        public string sku_code { get; set; }
    }
}
