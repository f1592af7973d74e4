namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 司机证件图片（T_BD_FILE）
    /// </summary>
    public class DriverImage
    {
        /// <summary>
        /// 司机ID
        /// </summary>
        public string DriverId { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string ImageUri { get; set; }
        /// <summary>
        /// 附件类型
        /// </summary>
        public string AnnexTypeNumber { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string Type { get; set; }
    }
}
