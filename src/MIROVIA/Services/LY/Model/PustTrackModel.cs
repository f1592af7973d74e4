/*
 * Holds one track event, with every field a plain string.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 推送的轨迹事件
    /// </summary>
    public class PustTrackModel
    {
        public string AWBNum { get; set; }
        public string container_num { get; set; }
        public string Status { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Kept as a string, so no date parsing or format check happens here.
        /// </summary>
        public string ActionDateTime { get; set; }
        public string ReceivedBy { get; set; }
        public string Remarks { get; set; }
    }
}
