namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子费用模型
    /// </summary>
    public class ContainerFeeModel
    {
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }

        /// <summary>
        /// 币种名称
        /// </summary>
        public string CurrencyName { get; set; }

        /// <summary>
        /// 币种编码
        /// </summary>
        public string CurrencyNumber { get; set; }

        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate { get; set; }

        /// <summary>
        /// FeeTypeName
        /// </summary>
        public string FeeTypeName { get; set; }
    }
}
