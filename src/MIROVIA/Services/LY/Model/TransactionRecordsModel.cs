namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 交易记录
    /// </summary>
    public class TransactionRecordsModel : BaseModel
    {
    }
}
