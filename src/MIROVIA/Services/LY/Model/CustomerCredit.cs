namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户授信额度
    /// </summary>
    public class CustomerCredit
    {
        public long? CustomerId { get; set; }
        public long? Id { get; set; }
    }
}
