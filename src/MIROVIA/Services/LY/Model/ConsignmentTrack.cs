/*
 * Compares track rows by value, using all seven fields joined into one key for both Equals and
 * GetHashCode.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 快递轨迹（T_BD_LINECLEARTRACK）；字段全部相同的两条轨迹视为同一条，已保存的轨迹据此跳过
    /// </summary>
    public class ConsignmentTrack
    {
        public string DOCKNO { get; set; }
        public string ACTIVITY { get; set; }
        public string EVENTDATE { get; set; }
        public string EVENTTIME { get; set; }
        public string NEXT_LOCATION { get; set; }
        public string TRACKING_CODE { get; set; }
        public string TRANSIT_LOCATION { get; set; }

        private string Key => string.Join("\u0001", DOCKNO, ACTIVITY, EVENTDATE, EVENTTIME, NEXT_LOCATION, TRACKING_CODE, TRANSIT_LOCATION);

        public override bool Equals(object obj) => obj is ConsignmentTrack other && Key == other.Key;

        public override int GetHashCode() => Key.GetHashCode();
    }
}
