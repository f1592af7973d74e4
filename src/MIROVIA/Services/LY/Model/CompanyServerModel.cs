namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 公司域名
    /// </summary>
    public class CompanyServerModel
    {
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 域名
        /// </summary>
        public string CompanyUrl { get; set; }
    }
}
