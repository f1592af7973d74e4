namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 服务商资金流水
    /// </summary>
    public class PaymentCapitalFlowModel
    {
        public decimal? Amount { get; set; }
        public decimal? Balance { get; set; }
        public string CapitalType { get; set; }
        public string CreateDate { get; set; }
        public long? CreaterId { get; set; }
        public long? CurrencyId { get; set; }
        public long? ReceiptId { get; set; }
        public long? ServersId { get; set; }
        public long? WayBillId { get; set; }
    }
}
