using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 优惠券审核（启用、停用）
    /// </summary>
    public class AuditCouponModel
    {
        public int? AuditStatus { get; set; }
        public List<long> IdCollection { get; set; }
    }
}
