/*
 * Holds one event's date, place and details, all as unparsed strings.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// CNE轨迹事件
    /// </summary>
    public class TrackingEventList
    {
        public string date { get; set; }
        public string place { get; set; }
        public string details { get; set; }
    }
}
