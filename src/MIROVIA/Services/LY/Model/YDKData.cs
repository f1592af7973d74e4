/*
 * One waybill entry in the track response, holding its list of tracking events.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运德轨迹接口返回的运单
    /// </summary>
    public class YDKData
    {
        public List<YDKDetail> details { get; set; }
    }
}
