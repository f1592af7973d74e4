namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 服务商资金流水
    /// </summary>
    public class PaymentCapitalFlowModel
    {
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 余额
        /// </summary>
        public decimal? Balance { get; set; }
        /// <summary>
        /// 资金类型
        /// </summary>
        public string CapitalType { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 收付款记录Id
        /// </summary>
        public long? ReceiptId { get; set; }
        /// <summary>
        /// 服务商
        /// </summary>
        public long? ServersId { get; set; }
        /// <summary>
        /// 运单Id
        /// </summary>
        public long? WayBillId { get; set; }
    }
}
