namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 货量统计
    /// </summary>
    public class CargoVolumeStatisticsModel
    {
    }
}
