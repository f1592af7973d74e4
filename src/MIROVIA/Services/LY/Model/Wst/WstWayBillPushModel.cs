using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 运单推送参数
    /// </summary>
    public class WstWayBillPushModel
    {
        /// <summary>
        /// 运单ID
        /// </summary>
        public List<long> WayBillIds { get; set; }
    }
}
