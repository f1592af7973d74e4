namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 唛头利润报表
    /// </summary>
    public class ReportProfitByMarksModel
    {
        /// <summary>
        /// 利润合计
        /// </summary>
        public decimal? ProfitTotal { get; set; }
        /// <summary>
        /// 体积单价
        /// </summary>
        public decimal? VolumeUnitPrice { get; set; }
        /// <summary>
        /// 应付单价
        /// </summary>
        public decimal? Pay_UnitPrice { get; set; }
    }
}
