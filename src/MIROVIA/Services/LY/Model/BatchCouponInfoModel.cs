using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量删除优惠券
    /// </summary>
    public class BatchCouponInfoModel
    {
        /// <summary>
        /// 优惠券ID
        /// </summary>
        public List<long> CouponIds { get; set; }
    }
}
