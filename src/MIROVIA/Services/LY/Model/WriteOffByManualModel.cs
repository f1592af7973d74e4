using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 手工核销
    /// </summary>
    public class WriteOffByManualModel : BaseModel
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// DeliveryId
        /// </summary>
        public long? DeliveryId { get; set; }
        /// <summary>
        /// WayBillCollection
        /// </summary>
        public List<WriteOffByManualWayBillModel> WayBillCollection { get; set; }
    }
}
