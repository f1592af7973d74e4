namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 汇率
    /// </summary>
    public class RateModel : BaseModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 币别名称
        /// </summary>
        public string CurrencyName { get; set; }
        /// <summary>
        /// 兑换币别名称
        /// </summary>
        public string ExchangeCurrencyName { get; set; }
        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// 禁用状态
        /// </summary>
        public string ForbidStatus { get; set; }
        /// <summary>
        /// CurrencyId
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// ExchangeCurrencyId
        /// </summary>
        public long? ExchangeCurrencyId { get; set; }
    }
}
