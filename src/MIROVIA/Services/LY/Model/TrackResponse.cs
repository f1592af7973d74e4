/*
 * Holds two strings, Error and Message, and parses neither of them.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 轨迹推送接口返回内容
    /// </summary>
    public class TrackResponse
    {
        public string Error { get; set; }
        public string Message { get; set; }
    }
}
