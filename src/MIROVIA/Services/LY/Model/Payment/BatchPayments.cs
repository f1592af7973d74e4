using System.Collections.Generic;
namespace MIROVIA.Services.LY.Model.Payment
{
    /// <summary>
    /// 批量应付
    /// </summary>
    public class BatchPayments
    {
        /// <summary>
        /// 审核状态
        /// </summary>
        public string AuditStatus { get; set; }
        /// <summary>
        /// 计算方式（batch 批量）
        /// </summary>
        public string CalculateValue { get; set; }
        /// <summary>
        /// 应付
        /// </summary>
        public List<PaymentInfoModel> Payments { get; set; }
    }
}
