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
    }
}
