using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单应收详情
    /// </summary>
    public class WaybillReceivableDetails
    {
        public List<BankAccountModel> BankAccountList { get; set; }
        /// <summary>
        /// 主键ID
        /// </summary>
        public long? Id { get; set; }
        public List<ReceivableInfoModel> ReceivableList { get; set; }
        /// <summary>
        /// 对账单ID
        /// </summary>
        public long? StatementId { get; set; }
        public string StatementNumber { get; set; }
        /// <summary>
        /// 体积
        /// </summary>
        public decimal? Volume { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public decimal? Weight { get; set; }
    }
}
