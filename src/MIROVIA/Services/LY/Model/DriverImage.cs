namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 司机证件图片（T_BD_FILE）
    /// </summary>
    public class DriverImage
    {
        public string DriverId { get; set; }
        public string ImageUri { get; set; }
        public string AnnexTypeNumber { get; set; }
        public string Type { get; set; }
    }
}
