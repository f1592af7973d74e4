namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户余额视图
    /// </summary>
    public class V_CustomerBalanceModel
    {
        public decimal? BalanceAmount { get; set; }
        public string Company { get; set; }
        public long? CurrencyId { get; set; }
        public string Id { get; set; }
        public long? SaleerId { get; set; }
        public string kws { get; set; }
        public string Code { get; set; }
        public string CurrencyName { get; set; }
        public string CurrencyNumber { get; set; }
        public string CustomerName { get; set; }
        public string CustomerNumber { get; set; }
        public string Expr1 { get; set; }
        public string Name { get; set; }
        public string SaleerName { get; set; }
        public string SysmBOL { get; set; }
    }
}
