namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 近七日每日统计
    /// </summary>
    public class DataStatisticsModel
    {
        public string weeknum { get; set; }
        public string daynum { get; set; }
        public int? ExpressCreateNumber { get; set; }
        public int? WaybillCreateNumber { get; set; }
    }
}
