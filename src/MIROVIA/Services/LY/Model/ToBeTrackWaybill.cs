namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 待注册17track追踪的运单
    /// </summary>
    public class ToBeTrackWaybill
    {
        /// <summary>
        /// 追踪号
        /// </summary>
        public string TrackNo { get; set; }
        /// <summary>
        /// 运输商编码（17track 运输商代码）
        /// </summary>
        public string TransporterNumber { get; set; }
        /// <summary>
        /// 运单ID
        /// </summary>
        public long? WaybillId { get; set; }
    }
}
