/*
 * Carries a batch receivable request that inherits the query and token fields of BaseModel.
 * Customer statement entries come in two lists, CustomerStatementInfo and StatementReceivable,
 * while ReceivableIds is a single string.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量应收
    /// </summary>
    public class BatchReceivable : BaseModel
    {
        public string AccountPeriod { get; set; }
        public string BankAccount { get; set; }
        public string BillDate { get; set; }
        public List<CustomerStatementInfo> CustomerStatementInfo { get; set; }
        public string IsOriginal { get; set; }
        public string ReceivableIds { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        public List<CustomerStatementInfo> StatementReceivable { get; set; }
    }
}
