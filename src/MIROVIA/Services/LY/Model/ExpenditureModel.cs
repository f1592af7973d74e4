namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 支出
    /// </summary>
    public class ExpenditureModel : BaseModel
    {
        public string AmountRange { get; set; }
        public long? Id { get; set; }
    }
}
