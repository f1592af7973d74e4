namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 付款记录核销明细
    /// </summary>
    public class P_WaterListModel
    {
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 应付Id
        /// </summary>
        public long? PaymentId { get; set; }
        /// <summary>
        /// 收付款记录Id
        /// </summary>
        public long? ReceiptId { get; set; }
        /// <summary>
        /// 核销批次号
        /// </summary>
        public string WriteOffSeq { get; set; }
    }
}
