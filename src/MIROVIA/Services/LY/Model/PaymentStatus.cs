namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单费用付款状态（T_SAL_WAYBILL_FEE.FPAYMENTSTATUS）
    /// </summary>
    public static class PaymentStatus
    {
        /// <summary>
        /// 待更新运费
        /// </summary>
        public const string updatedFreight = "待更新运费";
        /// <summary>
        /// 未付款
        /// </summary>
        public const string NoPaid = "未付款";
        /// <summary>
        /// 待付款
        /// </summary>
        public const string TobePaid = "待付款";
        /// <summary>
        /// 已付款
        /// </summary>
        public const string Paid = "已付款";
        /// <summary>
        /// 已转代理
        /// </summary>
        public const string TransferredAgent = "已转代理";
    }
}
