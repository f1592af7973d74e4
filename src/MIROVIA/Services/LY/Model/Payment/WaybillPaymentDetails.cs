using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 运单应付明细
    /// </summary>
    public class WaybillPaymentDetails
    {
        public List<BankAccountModel> BankAccountList { get; set; }
        public List<PaymentInfoModel> PaymentList { get; set; }
        public long? StatementId { get; set; }
    }
}
