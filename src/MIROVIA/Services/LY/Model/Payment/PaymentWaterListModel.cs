namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 付款核销明细
    /// </summary>
    public class PaymentWaterListModel
    {
        public decimal? CurrentVerificationAmount { get; set; }
        public long? PaymentId { get; set; }
        public long? ReceiptId { get; set; }
    }
}
