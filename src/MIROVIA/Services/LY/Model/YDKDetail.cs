/*
 * One tracking event; date, location and both descriptions are plain strings, so no date parsing
 * happens here.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 运德轨迹事件
    /// </summary>
    public class YDKDetail
    {
        public string track_occur_date { get; set; }
        public string track_location { get; set; }
        public string track_description { get; set; }
        public string track_description_en { get; set; }
    }
}
