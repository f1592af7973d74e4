namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 利润分析
    /// </summary>
    public class ProfitAnalysisModel
    {
        public long? ContainerId { get; set; }
        public string SalesManCommission { get; set; }
        public long? WaybillId { get; set; }
    }
}
