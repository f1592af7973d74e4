namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户余额视图
    /// </summary>
    public class V_CustomerBalanceModel
    {
        /// <summary>
        /// 余额
        /// </summary>
        public decimal? BalanceAmount { get; set; }
        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SaleerId { get; set; }
        public string kws { get; set; }
        /// <summary>
        /// 代码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 币别名称
        /// </summary>
        public string CurrencyName { get; set; }
        /// <summary>
        /// 币别代码
        /// </summary>
        public string CurrencyNumber { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 客户代码
        /// </summary>
        public string CustomerNumber { get; set; }
        public string Expr1 { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public string SaleerName { get; set; }
        /// <summary>
        /// 币别符号
        /// </summary>
        public string SysmBOL { get; set; }
    }
}
