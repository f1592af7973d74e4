using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户优惠券明细
    /// </summary>
    public class CustomerCouponDetailsModel
    {
        public string ChannelIds { get; set; }
        public string ChannelType { get; set; }
        public decimal? CouponAmount { get; set; }
        public long? CurrencyId { get; set; }
        public long? CustomerId { get; set; }
        public decimal? LimitAmount { get; set; }
        public string Status { get; set; }
        public long? WaybillId { get; set; }
        public string platform { get; set; }
        public DateTime? BegDate { get; set; }
        public string ChannelNames { get; set; }
        public int? ClaimantLimit { get; set; }
        public long? CompanyId { get; set; }
        public long? CouponId { get; set; }
        public string CouponName { get; set; }
        public string CouponNumber { get; set; }
        public int? CouponType { get; set; }
        public DateTime? EndDate { get; set; }
        public long? Id { get; set; }
        public string UseRestriction { get; set; }
        public int? UseTimeLimit { get; set; }
        public string UsefulLife { get; set; }
    }
}
