namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户授信额度
    /// </summary>
    public class CustomerCredit
    {
        /// <summary>
        /// 客户Id
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public long? Id { get; set; }
    }
}
