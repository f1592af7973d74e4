namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户领取的优惠券（T_BD_CUSTOMER_COUPON）
    /// </summary>
    public class CustomerCouponModel
    {
        public string BegDate { get; set; }
        public string CouponCode { get; set; }
        public long? CouponId { get; set; }
        public long? CreaterId { get; set; }
        public long? CustomerId { get; set; }
        public string EndDate { get; set; }
        public string IsDisable { get; set; }
    }
}
