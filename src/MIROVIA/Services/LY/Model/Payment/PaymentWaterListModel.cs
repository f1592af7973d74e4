namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 付款核销明细
    /// </summary>
    public class PaymentWaterListModel
    {
        /// <summary>
        /// 本次核销金额
        /// </summary>
        public decimal? CurrentVerificationAmount { get; set; }
        /// <summary>
        /// 应付Id
        /// </summary>
        public long? PaymentId { get; set; }
        /// <summary>
        /// 收付款记录Id
        /// </summary>
        public long? ReceiptId { get; set; }
    }
}
