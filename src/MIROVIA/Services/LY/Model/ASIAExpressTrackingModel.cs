using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// ASIA 轨迹查询返回
    /// </summary>
    public class ASIAExpressTrackingModel
    {
        /// <summary>
        /// 每个订单的轨迹
        /// </summary>
        public List<ASIAExpressTrackItem> TrackItems { get; set; }
    }
}
