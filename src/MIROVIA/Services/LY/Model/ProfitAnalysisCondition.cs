namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 利润分析查询条件
    /// </summary>
    public class ProfitAnalysisCondition : BaseModel
    {
        /// <summary>
        /// 柜号
        /// </summary>
        public string InsideNo { get; set; }
        /// <summary>
        /// 唛头
        /// </summary>
        public string Marks { get; set; }
        /// <summary>
        /// 销售员
        /// </summary>
        public long? SaleerId { get; set; }
    }
}
