namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 优惠券
    /// </summary>
    public class CouponInfoModel : BaseModel
    {
        public long? AuditStatus { get; set; }
        public string BegDate { get; set; }
        public string ClaimantLimit { get; set; }
        public string CompanyId { get; set; }
        public decimal? CouponAmount { get; set; }
        public string CouponCode { get; set; }
        public string CreateDate { get; set; }
        public long? CreaterId { get; set; }
        public long? CurrencyId { get; set; }
        public long? CustomerId { get; set; }
        public string CustomerIds { get; set; }
        public string CustomerName { get; set; }
        public string EndDate { get; set; }
        public long? Id { get; set; }
        public string InitialNumber { get; set; }
        public decimal? LimitAmount { get; set; }
        public int? MaxReceie { get; set; }
        public long? ModifierId { get; set; }
        public string ModifyDate { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public int? ReceivedCount { get; set; }
        public string UseRestriction { get; set; }
        public string UseTimeLimit { get; set; }
        public long? UsefulLife { get; set; }
        public long? Version { get; set; }
        public int? UsedCount { get; set; }
    }
}
