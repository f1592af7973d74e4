using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 轨迹接口返回结果
    /// </summary>
    public class OrderTrackResult
    {
        /// <summary>
        /// 是否成功，1为成功
        /// </summary>
        public int? success { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        public string cnmessage { get; set; }
        /// <summary>
        /// 返回数据
        /// </summary>
        public List<YDKData> data { get; set; }
    }
}
