/*
 * Builds an order-creation body from a goods list, insured and logistics objects, and reference
 * strings. The snake_case names carry no attributes, so default serialization keeps them exactly
 * as written.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class TdbCreateOrder_Model
    {
        public string file_info { get; set; }
        public List<Goods_infoItem> goods_info { get; set; }
        public Insured_info insured_info { get; set; }
        public Logistics_info logistics_info { get; set; }
        public string platform_number { get; set; }
        public string product_code { get; set; }
        public string reference_number { get; set; }
        public string source { get; set; }
    }
}
