namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 支出
    /// </summary>
    public class ExpenditureModel : BaseModel
    {
        /// <summary>
        /// 金额范围
        /// </summary>
        public string AmountRange { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public long? Id { get; set; }
    }
}
