namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户领取的优惠券（T_BD_CUSTOMER_COUPON）
    /// </summary>
    public class CustomerCouponModel
    {
        /// <summary>
        /// 开始日期
        /// </summary>
        public string BegDate { get; set; }
        /// <summary>
        /// 兑换码
        /// </summary>
        public string CouponCode { get; set; }
        /// <summary>
        /// 优惠券ID
        /// </summary>
        public long? CouponId { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public string EndDate { get; set; }
        /// <summary>
        /// 是否停用
        /// </summary>
        public string IsDisable { get; set; }
    }
}
