namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户会员卡（T_BD_CUSTOMER_CARD）
    /// </summary>
    public class CustomerMemberCardModel
    {
        public long? CustomerId { get; set; }
        public long? MemberCardId { get; set; }
        public long? CreaterId { get; set; }
    }
}
