/*
 * The values start at 1, so an unset TrackType is 0 and matches no member.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 轨迹查询方式
    /// </summary>
    public enum TrackType
    {
        运单号 = 1,
        快递单号 = 2,
        收件人电话 = 3,
        货柜单号 = 4
    }
}
