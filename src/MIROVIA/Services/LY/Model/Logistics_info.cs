/*
 * Describes one shipment's logistics: origin, transit and destination addresses and countries, an
 * express company, tracking and logistics numbers, bl_no, a departure date, package details, a
 * price with its currency, a weight and a box count.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class Logistics_info
    {
        public string address_type { get; set; }
        public string bl_no { get; set; }
        public string currency { get; set; }
        /// <summary>
        /// departure_date is a string, so its format is whatever the caller writes; no parsing or
        /// validation happens here.
        /// </summary>
        public string departure_date { get; set; }
        public string destination_address { get; set; }
        public string destination_country { get; set; }
        public string express_company { get; set; }
        public string fragile_attribute { get; set; }
        public string logistics_number { get; set; }
        public string origin_address { get; set; }
        public string origin_country { get; set; }
        public string package_type { get; set; }
        public decimal? price { get; set; }
        public string shipment_id { get; set; }
        public decimal? total_box { get; set; }
        public string tracking_number { get; set; }
        public string transit_address { get; set; }
        public string transit_country { get; set; }
        public string transportation_type { get; set; }
        public decimal? weight { get; set; }
    }
}
