/*
 * Holds an order made up entirely of strings: the from_ and to_ address, area, mobile and post
 * code fields, the names, the codes and the goods details. Because even the counts and sizes are
 * text, any number must be formatted into a string before it is set.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class TeexpressOrderModel
    {
        public string bar_code { get; set; }
        public string customer_id { get; set; }
        public string email { get; set; }
        public string from_address { get; set; }
        public string from_area { get; set; }
        public string from_mobile { get; set; }
        public string from_post_code { get; set; }
        public string get_code { get; set; }
        public string goods_name { get; set; }
        /// <summary>
        /// goods_num, goods_weight, measurement and volume all accept any text, null included.
        /// </summary>
        public string goods_num { get; set; }
        public string goods_weight { get; set; }
        public string measurement { get; set; }
        public string order_no { get; set; }
        public string remark_code { get; set; }
        public string send_code { get; set; }
        public string to_address { get; set; }
        public string to_area { get; set; }
        public string to_mobile { get; set; }
        public string to_post_code { get; set; }
        public string to_user_name { get; set; }
        public string user_name { get; set; }
        public string volume { get; set; }
    }
}
