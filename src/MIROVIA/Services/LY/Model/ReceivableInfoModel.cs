using System;
using System.Collections.Generic;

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
        /// ExpenseTypeName
        /// </summary>
        public string ExpenseTypeName { get; set; }

        /// <summary>
        /// ExpenseTypeNumber
        /// </summary>
        public string ExpenseTypeNumber { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? UnitPrice { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }

        /// <summary>
        /// ChargeQuantity
        /// </summary>
        public string ChargeQuantity { get; set; }
    }
}
