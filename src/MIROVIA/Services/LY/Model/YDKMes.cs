/*
 * Top-level track response: an integer success value and a list of waybill entries.
 */
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运德轨迹接口返回
    /// </summary>
    public class YDKMes
    {
        public int success { get; set; }
        public List<YDKData> data { get; set; }
    }
}
