using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// ASIA 一个订单的轨迹
    /// </summary>
    public class ASIAExpressTrackItem
    {
        /// <summary>
        /// 轨迹节点
        /// </summary>
        public List<ASIAExpressTrack> Tracks { get; set; }
    }
}
