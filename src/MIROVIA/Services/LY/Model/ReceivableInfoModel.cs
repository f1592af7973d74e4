namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 应收信息
    /// </summary>
    public class ReceivableInfoModel
    {
        public long? ContainerId { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 对账单ID
        /// </summary>
        public long? StatementId { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string Number { get; set; }
        public string WayBillNumber { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        public string CalculateType { get; set; }
        public decimal? ChargeQuantity { get; set; }
        public long? ChargeUnit { get; set; }
        public string ChargeUnitName { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        public string CurrencyName { get; set; }
        public decimal? ExchangeRate { get; set; }
        public long? ExpenseTypeId { get; set; }
        public string ExpenseTypeName { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }

        /// <summary>
        /// 客户币别ID
        /// </summary>
        public long? CustomerCurrencyId { get; set; }

        /// <summary>
        /// 客户币别
        /// </summary>
        public string CustomerCurrencyName { get; set; }
        /// <summary>
        /// BillRemarks
        /// </summary>
        public string BillRemarks { get; set; }

        /// <summary>
        /// 币种编码
        /// </summary>
        public string CurrencyNumber { get; set; }

        /// <summary>
        /// WriteOffAmount
        /// </summary>
        public decimal? WriteOffAmount { get; set; }
    }
}
