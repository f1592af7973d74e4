/*
 * Order payload with consignee address and contact fields, customer and buyer IDs, product, trade
 * and cargo type, weight and piece count, plus lists of invoice lines and package volumes.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class YellowDuckModel
    {
        public string buyerid { get; set; }
        public string cargo_type { get; set; }
        public string consignee_address { get; set; }
        public string consignee_city { get; set; }
        public string consignee_companyname { get; set; }
        public string consignee_doorno { get; set; }
        public string consignee_email { get; set; }
        public string consignee_mobile { get; set; }
        public string consignee_name { get; set; }
        public string consignee_postcode { get; set; }
        public string consignee_state { get; set; }
        public string consignee_taxno { get; set; }
        public string consignee_telephone { get; set; }
        public string country { get; set; }
        public string customer_id { get; set; }
        public string customer_userid { get; set; }
        /// <summary>
        /// Each entry is one YellowDuckInvoiceModel invoice line.
        /// </summary>
        public List<YellowDuckInvoiceModel> orderInvoiceParam { get; set; }
        /// <summary>
        /// Property and element type share the name orderVolumeParam; each element holds one
        /// package's dimensions and weight as strings.
        /// </summary>
        public List<orderVolumeParam> orderVolumeParam { get; set; }
        /// <summary>
        /// The cargo amount, piece count and weight are nullable decimals, so an unset value stays
        /// null rather than zero.
        /// </summary>
        public decimal? order_cargoamount { get; set; }
        public string order_customerinvoicecode { get; set; }
        public int? order_insurance { get; set; }
        public decimal? order_piece { get; set; }
        public string order_returnsign { get; set; }
        public string order_transactionurl { get; set; }
        public long? product_id { get; set; }
        public string product_imagepath { get; set; }
        public string trade_type { get; set; }
        public decimal? weight { get; set; }
    }
}
