namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运费试算明细
    /// </summary>
    public class FeeTrailDetails
    {
    }
}
