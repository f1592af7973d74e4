namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 利润分析
    /// </summary>
    public class ProfitAnalysisModel
    {
        /// <summary>
        /// 柜子Id
        /// </summary>
        public long? ContainerId { get; set; }
        /// <summary>
        /// 销售提成
        /// </summary>
        public string SalesManCommission { get; set; }
        /// <summary>
        /// 运单Id
        /// </summary>
        public long? WaybillId { get; set; }
    }
}
