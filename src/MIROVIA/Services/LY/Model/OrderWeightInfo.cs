/*
 * Holds an order's weight and charge figures along with its list of separate fees. Weight,
 * chargeweight and amount are strings, so numeric use needs parsing.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 订单重量信息
    /// </summary>
    public class OrderWeightInfo
    {
        public string amount { get; set; }
        public string chargeweight { get; set; }
        public List<Feecollection> feecollection { get; set; }
        public long? orderid { get; set; }
        public long? shippingchannelid { get; set; }
        public string weight { get; set; }
    }
}
