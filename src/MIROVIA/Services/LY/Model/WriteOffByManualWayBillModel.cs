using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 手工核销的运单
    /// </summary>
    public class WriteOffByManualWayBillModel
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// WriteOffAmount
        /// </summary>
        public decimal? WriteOffAmount { get; set; }
        /// <summary>
        /// Coupon
        /// </summary>
        public decimal? Coupon { get; set; }
        /// <summary>
        /// CouponId
        /// </summary>
        public long? CouponId { get; set; }
        /// <summary>
        /// CustomerCouponId
        /// </summary>
        public long? CustomerCouponId { get; set; }
        /// <summary>
        /// PointsAmount
        /// </summary>
        public decimal? PointsAmount { get; set; }
        /// <summary>
        /// UserIntegral
        /// </summary>
        public int? UserIntegral { get; set; }
    }
}
