namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 分区信息
    /// </summary>
    public class ZoneInfoModel
    {
        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// 港口ID
        /// </summary>
        public long? PortId { get; set; }
        public string PostCode { get; set; }
        public long? ZoneId { get; set; }
    }
}
