/*
 * Plain property bag that ties one image URI to a nullable usage record and driver ID, with no
 * validation.
 */
namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 车辆使用记录照片
    /// </summary>
    public class VehiclePhotoModel
    {
        public long? UsageRecordId { get; set; }
        public long? DriverId { get; set; }
        public string ImageUri { get; set; }
        public string AnnexTypeNumber { get; set; }
        public string Type { get; set; }
    }
}
