namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户流水
    /// </summary>
    public class CustomerStatementModel : BaseModel
    {
        public decimal? Amount { get; set; }
        public decimal? Balance { get; set; }
        public long? CustomerId { get; set; }
        public long? Id { get; set; }
        public long? ReceiptId { get; set; }
        public string Remarks { get; set; }
        public long? StatementId { get; set; }
        public string TransactionType { get; set; }
        public string WaybillNumber { get; set; }
    }
}
