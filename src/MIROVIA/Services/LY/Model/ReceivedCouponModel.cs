using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 已领取的优惠券
    /// </summary>
    public class ReceivedCouponModel
    {
        public string CreateDate { get; set; }
        public string ChannelIds { get; set; }
        public string ChannelNames { get; set; }
        public int? ChannelType { get; set; }
        public long? CouponId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public DateTime? DisableDate { get; set; }
        public DateTime? EndDate { get; set; }
        public long? Id { get; set; }
        public string IsDisable { get; set; }
        public string IsUsed { get; set; }
    }
}
