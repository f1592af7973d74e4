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
    }
}
