namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 微信小程序
    /// </summary>
    public class Applet
    {
        /// <summary>
        /// 公司
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 小程序AppID
        /// </summary>
        public string AppID { get; set; }
        /// <summary>
        /// 已入库页面
        /// </summary>
        public string YRKUrl { get; set; }
        /// <summary>
        /// 已收货页面
        /// </summary>
        public string YSHUrl { get; set; }
        /// <summary>
        /// 已出货页面
        /// </summary>
        public string YCHUrl { get; set; }
        /// <summary>
        /// 待付款页面
        /// </summary>
        public string DFKUrl { get; set; }
        /// <summary>
        /// 待提货页面
        /// </summary>
        public string DTHUrl { get; set; }
        /// <summary>
        /// 已发运页面
        /// </summary>
        public string YFYUrl { get; set; }
    }
}
