namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 批量导入运单图片
    /// </summary>
    public class BatchWaybillImage
    {
        /// <summary>
        /// WaybillImage
        /// </summary>
        public System.Drawing.Image WaybillImage { get; set; }

        /// <summary>
        /// row
        /// </summary>
        public int row { get; set; }
        public string AlternativeWaybillImagePath { get; set; }
    }
}
