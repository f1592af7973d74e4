namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 会员卡
    /// </summary>
    public class MemberCardInfoModel : BaseModel
    {
        public long? Id { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 禁用状态
        /// </summary>
        public string ForbidStatus { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 消费金额门槛
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal? Discount { get; set; }
            /// <summary>
        /// 是否免费卡（1是）
        /// </summary>
        public int? Forfree { get; set; }
        /// <summary>
        /// 适用公司ID
        /// </summary>
        public int? CompanyId { get; set; }
    }
}
