namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 优惠券使用时间限制（FUseTimeLimit 的取值）
    /// </summary>
    public static class UseTimeLimit
    {
        /// <summary>
        /// 按活动起止日期
        /// </summary>
        public const string ActivitiesCoupon = "ActivitiesCoupon";
        /// <summary>
        /// 领取后有效天数
        /// </summary>
        public const string UsefulLife = "UsefulLife";
    }
}
