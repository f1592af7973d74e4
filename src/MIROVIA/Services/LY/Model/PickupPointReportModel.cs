namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 自提点报表条件
    /// </summary>
    public class PickupPointReportModel
    {
        /// <summary>
        /// 自提点入库日期："yyyy-MM-dd - yyyy-MM-dd" 或 "yyyy-MM"
        /// </summary>
        public string PickUpScanDate { get; set; }
        /// <summary>
        /// 自提点ID
        /// </summary>
        public long? PickupAddressId { get; set; }
    }
}
