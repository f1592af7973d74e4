namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户流水
    /// </summary>
    public class CustomerStatementModel : BaseModel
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
        /// 客户Id
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 收付款记录Id
        /// </summary>
        public long? ReceiptId { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 对账单Id
        /// </summary>
        public long? StatementId { get; set; }
        /// <summary>
        /// 交易类型
        /// </summary>
        public string TransactionType { get; set; }
        /// <summary>
        /// 运单号
        /// </summary>
        public string WaybillNumber { get; set; }
    }
}
