namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 已生成对账单而未生效的费用
    /// </summary>
    public class StatementBlockedFeeModel
    {
        /// <summary>
        /// 费用ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// 费用类型ID
        /// </summary>
        public long? ExpenseTypeId { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
        /// <summary>
        /// 未生效原因
        /// </summary>
        public string Remarks { get; set; }
    }
}
