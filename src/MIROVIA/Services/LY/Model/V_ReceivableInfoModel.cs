using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单应收明细
    /// </summary>
    public class V_ReceivableInfoModel
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WayBillId { get; set; }
        /// <summary>
        /// 费用类型编码
        /// </summary>
        public string ExpenseTypeNumber { get; set; }
        /// <summary>
        /// 费用类型名称
        /// </summary>
        public string ExpenseTypeName { get; set; }
        /// <summary>
        /// 计费数量
        /// </summary>
        public decimal? ChargeQuantity { get; set; }
        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }
    }
}
