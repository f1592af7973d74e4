using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 运单应付明细
    /// </summary>
    public class WaybillPaymentDetails
    {
        /// <summary>
        /// 收款账户
        /// </summary>
        public List<BankAccountModel> BankAccountList { get; set; }
        /// <summary>
        /// 应付
        /// </summary>
        public List<PaymentInfoModel> PaymentList { get; set; }
        /// <summary>
        /// 对账单Id
        /// </summary>
        public long? StatementId { get; set; }
    }
}
