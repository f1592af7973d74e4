using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 对账单明细
    /// </summary>
    public class StatementAccount
    {
        /// <summary>
        /// AccountIds
        /// </summary>
        public string AccountIds { get; set; }
        /// <summary>
        /// StatementId
        /// </summary>
        public long? StatementId { get; set; }
        /// <summary>
        /// StatementNumber
        /// </summary>
        public string StatementNumber { get; set; }
    }
}
