namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 核销客户余额（视图）
    /// </summary>
    public class V_WriteOffModel
    {
        public decimal? BalanceAmount { get; set; }
        public long? CurrencyId { get; set; }
    }
}
