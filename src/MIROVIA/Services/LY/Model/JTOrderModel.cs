/*
 * Holds one order for the detail list of JTCreateOrderModel: shipper and receiver names, contacts,
 * addresses and zips, a goods description, a quantity and weight, and integer codes for goods
 * type, payment and service.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class JTOrderModel
    {
        public string Item_name { get; set; }
        public string api_key { get; set; }
        public string cuscode { get; set; }
        /// <summary>
        /// goodsType, payType and servicetype are plain nullable ints, so their meaning comes from
        /// whoever fills them and is not set or checked in this class.
        /// </summary>
        public int? goodsType { get; set; }
        public string goodsdesc { get; set; }
        public long? orderid { get; set; }
        public int? payType { get; set; }
        public decimal? qty { get; set; }
        public string receiver_addr { get; set; }
        public string receiver_name { get; set; }
        public string receiver_phone { get; set; }
        public string receiver_zip { get; set; }
        public string sender_zip { get; set; }
        public int? servicetype { get; set; }
        public string shipper_addr { get; set; }
        public string shipper_contact { get; set; }
        public string shipper_name { get; set; }
        public string shipper_phone { get; set; }
        public string username { get; set; }
        public decimal? weight { get; set; }
    }
}
