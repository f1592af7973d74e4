using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 收款流水
    /// </summary>
    public class WaterListModel
    {
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// AmountR
        /// </summary>
        public decimal? AmountR { get; set; }
        /// <summary>
        /// Coupon
        /// </summary>
        public decimal? Coupon { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// PointsAmount
        /// </summary>
        public decimal? PointsAmount { get; set; }
        /// <summary>
        /// ReceiptId
        /// </summary>
        public long? ReceiptId { get; set; }
        /// <summary>
        /// ReceivableId
        /// </summary>
        public long? ReceivableId { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// WriteOffSeq
        /// </summary>
        public int? WriteOffSeq { get; set; }
    }
}
