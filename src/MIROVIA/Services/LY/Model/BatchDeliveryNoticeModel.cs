/*
 * Carries a batch operation on delivery notices: notice ID strings, notice models, and a target
 * State, delivery company ID and driver ID.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量操作派送通知
    /// </summary>
    public class BatchDeliveryNoticeModel
    {
        public List<string> IdCollection { get; set; }
        public List<DeliveryNoticeModel> DONOCollection { get; set; }
        public string State { get; set; }
        public long? DeliveryCompanyId { get; set; }
        public long? DriverId { get; set; }
    }
}
