using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 已领取的优惠券
    /// </summary>
    public class ReceivedCouponModel
    {
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 渠道ID（逗号分隔）
        /// </summary>
        public string ChannelIds { get; set; }
        /// <summary>
        /// 渠道名称
        /// </summary>
        public string ChannelNames { get; set; }
        /// <summary>
        /// 渠道限制类型
        /// </summary>
        public int? ChannelType { get; set; }
        /// <summary>
        /// 优惠券ID
        /// </summary>
        public long? CouponId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户代码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 停用日期
        /// </summary>
        public DateTime? DisableDate { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 是否停用
        /// </summary>
        public string IsDisable { get; set; }
        /// <summary>
        /// 是否已使用
        /// </summary>
        public string IsUsed { get; set; }
    }
}
