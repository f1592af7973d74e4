using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 优惠券审核（启用、停用）
    /// </summary>
    public class AuditCouponModel
    {
        /// <summary>
        /// 审核状态（1启用）
        /// </summary>
        public int? AuditStatus { get; set; }
        /// <summary>
        /// ID集合
        /// </summary>
        public List<long> IdCollection { get; set; }
    }
}
