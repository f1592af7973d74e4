namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运单应收明细
    /// </summary>
    public class WayBillReceivableDetailsModel
    {
    }
}
