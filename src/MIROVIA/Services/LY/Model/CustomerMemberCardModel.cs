namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户会员卡（T_BD_CUSTOMER_CARD）
    /// </summary>
    public class CustomerMemberCardModel
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 会员卡ID
        /// </summary>
        public long? MemberCardId { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
    }
}
