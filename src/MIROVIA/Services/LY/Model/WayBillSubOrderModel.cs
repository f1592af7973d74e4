using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单子单（面单）
    /// </summary>
    public class WayBillSubOrderModel
    {
        /// <summary>
        /// 子单ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WaybillId { get; set; }
        /// <summary>
        /// 参考号
        /// </summary>
        public string ReferenceNumber { get; set; }
        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackingNumber { get; set; }
        /// <summary>
        /// 包裹号
        /// </summary>
        public string PackageNumber { get; set; }
        /// <summary>
        /// 分拣码
        /// </summary>
        public string SortCode { get; set; }
        /// <summary>
        /// 面单地址
        /// </summary>
        public string LabelUrl { get; set; }
        /// <summary>
        /// 包裹ID
        /// </summary>
        public long? PackageId { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
    }
}
