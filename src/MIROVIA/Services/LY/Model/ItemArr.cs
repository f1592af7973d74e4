/*
 * Holds one invoice line with two name fields, a quantity, a unit charge, a weight and a SKU, each
 * stored as a string.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ItemArr
    {
        public string invoice_cnname { get; set; }
        public string invoice_enname { get; set; }
        public string invoice_quantity { get; set; }
        public string invoice_unitcharge { get; set; }
        public string invoice_weight { get; set; }
        public string sku { get; set; }
    }
}
