namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 服务商余额（视图）
    /// </summary>
    public class V_ServersBalanceModel
    {
        /// <summary>
        /// 可用余额
        /// </summary>
        public decimal? BalanceAmount { get; set; }
        /// <summary>
        /// 币别
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public string Id { get; set; }
    }
}
