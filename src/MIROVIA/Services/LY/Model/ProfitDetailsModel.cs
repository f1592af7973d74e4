namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单利润明细
    /// </summary>
    public class ProfitDetailsModel
    {
    }
}
