/*
 * Holds an import batch of ReceivableData rows, with one AuditStatus and one CalculateValue for
 * the whole batch, both as strings.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量应收（导入）
    /// </summary>
    public class BatchReceivables
    {
        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditStatus { get; set; }
        public string CalculateValue { get; set; }
        public List<ReceivableData> Receivables { get; set; }
    }
}
