/*
 * Describes one photo attached to a delivery spending record, with the driver id, image location
 * and attachment type fields.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 派送支出照片
    /// </summary>
    public class DeliverySpendingPhotoModel
    {
        public long? DeliverySpendingId { get; set; }
        public long? DriverId { get; set; }
        public string ImageUri { get; set; }
        public string AnnexTypeNumber { get; set; }
        public string Type { get; set; }
    }
}
