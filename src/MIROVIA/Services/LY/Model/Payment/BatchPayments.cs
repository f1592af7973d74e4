using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 批量应付
    /// </summary>
    public class BatchPayments
    {
        public string AuditStatus { get; set; }
        public string CalculateValue { get; set; }
        public List<PaymentInfoModel> Payments { get; set; }
    }
}
