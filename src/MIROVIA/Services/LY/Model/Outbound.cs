namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 出库推送内容（悟空）
    /// </summary>
    public class Outbound
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderid { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public string status { get; set; }
    }
}
