using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 柜子派送信息
    /// </summary>
    public class DeliverContainerModel
    {
        /// <summary>
        /// 柜子ID
        /// </summary>
        public long? Id { get; set; }

        /// <summary>
        /// 装柜运单
        /// </summary>
        public List<ContainerWaybillModel> WayBillCollection { get; set; }
    }
}
