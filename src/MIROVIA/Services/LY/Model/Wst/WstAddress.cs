namespace MIROVIA.Services.LY.Model.Wst
{
    /// <summary>
    /// WST 客户地址
    /// </summary>
    public class WstAddress
    {
        /// <summary>
        /// 地址名称
        /// </summary>
        public string firstname { get; set; }
        /// <summary>
        /// 姓
        /// </summary>
        public string lastname { get; set; }
        /// <summary>
        /// 地址电话
        /// </summary>
        public string telephone { get; set; }
        /// <summary>
        /// 地址公司
        /// </summary>
        public string company { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string address_1 { get; set; }
        /// <summary>
        /// 地址2
        /// </summary>
        public string address_2 { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string postcode { get; set; }
        /// <summary>
        /// 省/州
        /// </summary>
        public string zone { get; set; }
        /// <summary>
        /// 国家
        /// </summary>
        public string country { get; set; }
    }
}
