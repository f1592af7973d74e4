/*
 * Order push body: consignee, item and volume lists, country code, piece count, weight, reference
 * number and shipping method.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class YiCangPush
    {
        public Consignee Consignee { get; set; }
        public List<ItemArr> ItemArr { get; set; }
        public List<Volume> Volume { get; set; }
        public string country_code { get; set; }
        public int? order_pieces { get; set; }
        public decimal? order_weight { get; set; }
        public string reference_no { get; set; }
        public string shipping_method { get; set; }
    }
}
