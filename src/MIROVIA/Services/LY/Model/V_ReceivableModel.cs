namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 应收账单（视图）
    /// </summary>
    public class V_ReceivableModel : BaseModel
    {
    }
}
