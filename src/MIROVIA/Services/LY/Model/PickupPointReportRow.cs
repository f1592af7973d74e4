/*
 * Holds one row of the pickup point report. Every field, including both dates, is a string, so
 * dates keep whatever format was written.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 自提点报表行（接收/递出）
    /// </summary>
    public class PickupPointReportRow
    {
        public string ContainerNo { get; set; }
        public string Number { get; set; }
        public string Marks { get; set; }
        public string PickUpScanDate { get; set; }
        public string PickUpTime { get; set; }
        public string IdCard { get; set; }
    }
}
