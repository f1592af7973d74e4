namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 核销客户余额（视图）
    /// </summary>
    public class V_WriteOffModel
    {
        /// <summary>
        /// 可用余额
        /// </summary>
        public decimal? BalanceAmount { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public long? CurrencyId { get; set; }
    }
}
