namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单申报
    /// </summary>
    public class WayBillDeclareModel
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }

        /// <summary>
        /// 币种名称
        /// </summary>
        public string CurrencyName { get; set; }

        /// <summary>
        /// 申报品名
        /// </summary>
        public string DeclareName { get; set; }

        /// <summary>
        /// 申报英文品名
        /// </summary>
        public string DeclareEnName { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? QTY { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 币种ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// 出货数量
        /// </summary>
        public decimal? OutQTY { get; set; }
        public string CurrencyNumber { get; set; }
    }
}
