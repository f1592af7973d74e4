/*
 * Describes one goods line of an order exchanged through an external API, with camel-case member
 * names. Price and weight are double while quantity is decimal, so values need conversion before
 * they are mixed in arithmetic.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class ApiOrderItem
    {
        public string brand { get; set; }
        public string caseNo { get; set; }
        public string cname { get; set; }
        public string ename { get; set; }
        public string hsCode { get; set; }
        public string imageUrl { get; set; }
        public string material { get; set; }
        public double? price { get; set; }
        public string productUrl { get; set; }
        public decimal? quantity { get; set; }
        public string sku { get; set; }
        public string specifications { get; set; }
        public string unitCode { get; set; }
        public string used { get; set; }
        public double? weight { get; set; }
    }
}
