using System;
using System.Collections.Generic;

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
        /// 金额
        /// </summary>
        public decimal? Amount { get; set; }

        /// <summary>
        /// 币种名称
        /// </summary>
        public string CurrencyName { get; set; }

        /// <summary>
        /// DeclareEnName
        /// </summary>
        public string DeclareEnName { get; set; }

        /// <summary>
        /// 申报品名
        /// </summary>
        public string DeclareName { get; set; }

        /// <summary>
        /// OutQTY
        /// </summary>
        public int? OutQTY { get; set; }

        /// <summary>
        /// 单价
        /// </summary>
        public decimal? Price { get; set; }

        /// <summary>
        /// 件数
        /// </summary>
        public int? QTY { get; set; }
    }
}
