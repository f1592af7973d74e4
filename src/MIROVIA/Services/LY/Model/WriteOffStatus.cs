namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 核销状态（运单费用、应收、对账单的 FWRITEOFFSTATUS / FSTATUS）
    /// </summary>
    public static class WriteOffStatus
    {
        public const string NotWrittenOff = "未核销";
        public const string Portion = "部分核销";
        public const string Complete = "已核销";
        /// <summary>
        /// 已提交水单，待审核
        /// </summary>
        public const string WaterBill = "水单审核中";
        /// <summary>
        /// 对账单待客户确认
        /// </summary>
        public const string ToBeVerified = "待确认";
        /// <summary>
        /// 对账单已确认
        /// </summary>
        public const string Verified = "已确认";
    }
}
