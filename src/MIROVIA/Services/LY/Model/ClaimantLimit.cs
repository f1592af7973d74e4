namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 优惠券领取人限制（FClaimantLimit 的取值）
    /// </summary>
    public static class ClaimantLimit
    {
        /// <summary>
        /// 指定客户
        /// </summary>
        public const string CustomerSpecified = "CustomerSpecified";
    }
}
