namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 查询条件
    /// </summary>
    public class SearchConditionModel : BaseModel
    {
        /// <summary>
        /// 单据编码
        /// </summary>
        public string FormNumber { get; set; }
        /// <summary>
        /// 关键字搜索的字段，逗号分隔
        /// </summary>
        public string KeywordsField { get; set; }
        /// <summary>
        /// 默认的流程状态条件（SQL）
        /// </summary>
        public string DefaultProcessStatus { get; set; }
    }
}
