using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 应收核销流水
    /// </summary>
    public class ReceivableWaterListModel
    {
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// CurrentVerificationAmount
        /// </summary>
        public decimal? CurrentVerificationAmount { get; set; }
        /// <summary>
        /// ReceiptId
        /// </summary>
        public long? ReceiptId { get; set; }
        /// <summary>
        /// ReceivableId
        /// </summary>
        public long? ReceivableId { get; set; }
    }
}
