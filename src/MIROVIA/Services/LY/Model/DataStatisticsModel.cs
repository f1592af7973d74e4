namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 近七日每日统计
    /// </summary>
    public class DataStatisticsModel
    {
        /// <summary>
        /// 星期
        /// </summary>
        public string weeknum { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public string daynum { get; set; }
        /// <summary>
        /// 入库包裹数
        /// </summary>
        public int? ExpressCreateNumber { get; set; }
        /// <summary>
        /// 新增运单数
        /// </summary>
        public int? WaybillCreateNumber { get; set; }
    }
}
