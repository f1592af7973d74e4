namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 银行账户流水
    /// </summary>
    public class BankAccountStatementModel : BaseModel
    {
        /// <summary>
        /// 账户Id
        /// </summary>
        public long? AccountId { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 余额
        /// </summary>
        public decimal? Balance { get; set; }
        /// <summary>
        /// 公司Id
        /// </summary>
        public string CompanyId { get; set; }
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
    }
}
