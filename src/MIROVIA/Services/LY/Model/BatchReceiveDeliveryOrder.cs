using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量接收派送单
    /// </summary>
    public class BatchReceiveDeliveryOrder
    {
        public List<DeliveryOrderModel> deliveryOrders { get; set; }
    }
}
