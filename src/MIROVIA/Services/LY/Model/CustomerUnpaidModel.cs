namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户未核销金额（按月）
    /// </summary>
    public class CustomerUnpaidModel : BaseModel
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 月份区间（yyyy/MM - yyyy/MM）
        /// </summary>
        public string MonthRange { get; set; }
        /// <summary>
        /// 港口ID
        /// </summary>
        public long? PortId { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// 月份
        /// </summary>
        public string CreateMonth { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public string Currency { get; set; }
        public long? FCUSTOMERID { get; set; }
        /// <summary>
        /// 未核销金额
        /// </summary>
        public decimal? UnWriteOffAmount { get; set; }
    }
}
