namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户对账单信息
    /// </summary>
    public class CustomerStatementInfo
    {
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        public string ReceivableIds { get; set; }
    }
}
