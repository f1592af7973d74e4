namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 利润分析查询条件
    /// </summary>
    public class ProfitAnalysisCondition : BaseModel
    {
        public string InsideNo { get; set; }
        public string Marks { get; set; }
        public long? SaleerId { get; set; }
    }
}
