namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 唛头利润报表
    /// </summary>
    public class ReportProfitByMarksModel
    {
        public decimal? ProfitTotal { get; set; }
        public decimal? VolumeUnitPrice { get; set; }
    }
}
