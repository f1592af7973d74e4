namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户未核销金额（按月）
    /// </summary>
    public class CustomerUnpaidModel : BaseModel
    {
        public long? CustomerId { get; set; }
        public string MonthRange { get; set; }
        public long? PortId { get; set; }
        public long? SalerId { get; set; }
        public long? ShippingMethodId { get; set; }
        public string CreateMonth { get; set; }
        public string Currency { get; set; }
        public long? FCUSTOMERID { get; set; }
        public decimal? UnWriteOffAmount { get; set; }
    }
}
