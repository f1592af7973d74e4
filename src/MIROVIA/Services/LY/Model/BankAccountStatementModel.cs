namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 银行账户流水
    /// </summary>
    public class BankAccountStatementModel : BaseModel
    {
        public long? AccountId { get; set; }
        public decimal? Amount { get; set; }
        public decimal? Balance { get; set; }
        public string CompanyId { get; set; }
        public long? Id { get; set; }
        public long? ReceiptId { get; set; }
        public string Remarks { get; set; }
        public long? StatementId { get; set; }
    }
}
