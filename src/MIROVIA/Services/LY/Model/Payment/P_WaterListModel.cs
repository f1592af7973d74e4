namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 付款记录核销明细
    /// </summary>
    public class P_WaterListModel
    {
        public decimal? Amount { get; set; }
        public long? PaymentId { get; set; }
        public long? ReceiptId { get; set; }
        public string WriteOffSeq { get; set; }
    }
}
