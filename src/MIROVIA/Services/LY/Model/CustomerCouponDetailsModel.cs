using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户优惠券明细
    /// </summary>
    public class CustomerCouponDetailsModel
    {
        /// <summary>
        /// 渠道ID（逗号分隔）
        /// </summary>
        public string ChannelIds { get; set; }
        /// <summary>
        /// 渠道限制类型
        /// </summary>
        public string ChannelType { get; set; }
        /// <summary>
        /// 优惠券面值
        /// </summary>
        public decimal? CouponAmount { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 最低消费金额
        /// </summary>
        public decimal? LimitAmount { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WaybillId { get; set; }
        /// <summary>
        /// 平台（count 时为统计 SQL 片段）
        /// </summary>
        public string platform { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? BegDate { get; set; }
        /// <summary>
        /// 渠道名称
        /// </summary>
        public string ChannelNames { get; set; }
        /// <summary>
        /// 领取人限制
        /// </summary>
        public int? ClaimantLimit { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// 优惠券ID
        /// </summary>
        public long? CouponId { get; set; }
        /// <summary>
        /// 优惠券名称
        /// </summary>
        public string CouponName { get; set; }
        /// <summary>
        /// 优惠券数量
        /// </summary>
        public string CouponNumber { get; set; }
        /// <summary>
        /// 优惠券类型
        /// </summary>
        public int? CouponType { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 使用说明
        /// </summary>
        public string UseRestriction { get; set; }
        /// <summary>
        /// 使用时间限制
        /// </summary>
        public int? UseTimeLimit { get; set; }
        /// <summary>
        /// 有效天数
        /// </summary>
        public string UsefulLife { get; set; }
    }
}
