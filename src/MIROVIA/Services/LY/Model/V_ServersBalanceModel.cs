namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 服务商余额（视图）
    /// </summary>
    public class V_ServersBalanceModel
    {
        public decimal? BalanceAmount { get; set; }
        public long? CurrencyId { get; set; }
        public string Id { get; set; }
    }
}
