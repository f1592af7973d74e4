namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户优惠券状态（值即名称，统计时作为 Status 列返回）
    /// </summary>
    public static class CouponStatus
    {
        /// <summary>
        /// 可领取
        /// </summary>
        public const string CanReceive = "CanReceive";
        /// <summary>
        /// 可使用
        /// </summary>
        public const string Usable = "Usable";
        /// <summary>
        /// 已使用
        /// </summary>
        public const string Used = "Used";
        /// <summary>
        /// 已过期
        /// </summary>
        public const string Expired = "Expired";
    }
}
