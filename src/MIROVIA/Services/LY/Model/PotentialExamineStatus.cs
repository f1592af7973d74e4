namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 潜在客户审核状态（FExamineStatus 的取值）
    /// </summary>
    public static class PotentialExamineStatus
    {
        /// <summary>
        /// 待提交
        /// </summary>
        public const string ToBeSubmitted = "ToBeSubmitted";
        /// <summary>
        /// 待审核
        /// </summary>
        public const string ToBeReviewed = "ToBeReviewed";
        /// <summary>
        /// 已通过
        /// </summary>
        public const string Approved = "Approved";
    }
}
