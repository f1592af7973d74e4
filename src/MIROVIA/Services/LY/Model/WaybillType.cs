namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 大包运单的运输方式编码（T_BD_SUPPORTINFO.FNUMBER）
    /// </summary>
    public static class WaybillType
    {
        /// <summary>
        /// 海运大包
        /// </summary>
        public const string SeaBigParcel = "DB";
        /// <summary>
        /// 陆运大包
        /// </summary>
        public const string LandBigParcel = "LY";
    }
}
