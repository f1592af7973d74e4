/*
 * Wraps a single TrackResponse in its Response property, which can be null.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 轨迹推送接口返回
    /// </summary>
    public class TrackResponseModel
    {
        public TrackResponse Response { get; set; }
    }
}
