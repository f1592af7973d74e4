namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 优惠券
    /// </summary>
    public class CouponInfoModel : BaseModel
    {
        /// <summary>
        /// 审核状态（1启用）
        /// </summary>
        public long? AuditStatus { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        public string BegDate { get; set; }
        /// <summary>
        /// 领取人限制
        /// </summary>
        public string ClaimantLimit { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public string CompanyId { get; set; }
        /// <summary>
        /// 优惠券面值
        /// </summary>
        public decimal? CouponAmount { get; set; }
        /// <summary>
        /// 兑换码
        /// </summary>
        public string CouponCode { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户ID（逗号分隔）
        /// </summary>
        public string CustomerIds { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public string EndDate { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 发放数量
        /// </summary>
        public string InitialNumber { get; set; }
        /// <summary>
        /// 最低消费金额
        /// </summary>
        public decimal? LimitAmount { get; set; }
        /// <summary>
        /// 每位客户发放张数
        /// </summary>
        public int? MaxReceie { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierId { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public string ModifyDate { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 已领取数量
        /// </summary>
        public int? ReceivedCount { get; set; }
        /// <summary>
        /// 使用说明
        /// </summary>
        public string UseRestriction { get; set; }
        /// <summary>
        /// 使用时间限制
        /// </summary>
        public string UseTimeLimit { get; set; }
        /// <summary>
        /// 有效天数
        /// </summary>
        public long? UsefulLife { get; set; }
        /// <summary>
        /// 版本（并发控制）
        /// </summary>
        public long? Version { get; set; }
        /// <summary>
        /// 已使用数量
        /// </summary>
        public int? UsedCount { get; set; }
    }
}
