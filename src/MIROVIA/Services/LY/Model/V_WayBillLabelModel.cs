using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单标签（视图）
    /// </summary>
    public class V_WayBillLabelModel
    {
        /// <summary>
        /// AssignedBranch
        /// </summary>
        public string AssignedBranch { get; set; }
        /// <summary>
        /// BillId
        /// </summary>
        public long? BillId { get; set; }
        /// <summary>
        /// Data
        /// </summary>
        public dynamic Data { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// PrimarySortingCode
        /// </summary>
        public string PrimarySortingCode { get; set; }
        /// <summary>
        /// SecondarySortingCode
        /// </summary>
        public string SecondarySortingCode { get; set; }
        /// <summary>
        /// 跟踪号
        /// </summary>
        public string TrackNo { get; set; }
        /// <summary>
        /// WaybillNumber
        /// </summary>
        public string WaybillNumber { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
    }
}
