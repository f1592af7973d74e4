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

        /// <summary>
        /// 柜号（逗号分隔）
        /// </summary>
        public string ContainerNo { get; set; }

        /// <summary>
        /// 访问令牌
        /// </summary>
        public string Token { get; set; }
    }
}
