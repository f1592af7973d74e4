namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 下单接口返回的订单信息
    /// </summary>
    public class CreateorderData
    {
        /// <summary>
        /// 服务商单号
        /// </summary>
        public string shipping_method_no { get; set; }
        /// <summary>
        /// 订单ID
        /// </summary>
        public string order_id { get; set; }
        /// <summary>
        /// 渠道转单号
        /// </summary>
        public string channel_hawbcode { get; set; }
    }
}
