namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 公司信息
    /// </summary>
    public class V_CompanyInfoModel : BaseModel
    {
        public long? Id { get; set; }
        /// <summary>
        /// 简称
        /// </summary>
        public string ShortName { get; set; }
        /// <summary>
        /// 公司类型
        /// </summary>
        public string CompanyType { get; set; }
        /// <summary>
        /// 公众号AppID
        /// </summary>
        public string GzhAppid { get; set; }
        /// <summary>
        /// 公众号密钥
        /// </summary>
        public string GzhAppKey { get; set; }
        /// <summary>
        /// COMPANYWEBSITE
        /// </summary>
        public string COMPANYWEBSITE { get; set; }

        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }

        /// <summary>
        /// Phone
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// Street
        /// </summary>
        public string Street { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string ContactName { get; set; }
        /// <summary>
        /// 国家编码
        /// </summary>
        public string CountryNumber { get; set; }
        /// <summary>
        /// 国家名
        /// </summary>
        public string CountryName { get; set; }
        /// <summary>
        /// 省/州
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string PostCode { get; set; }
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 小程序域名
        /// </summary>
        public string DomainName { get; set; }
        /// <summary>
        /// 是否显示体积
        /// </summary>
        public int? ISSHOWVLOUNM { get; set; }
        /// <summary>
        /// 返佣人ID
        /// </summary>
        public long? ReturnId { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SalerId { get; set; }
        /// <summary>
        /// 默认价格方案ID
        /// </summary>
        public string SchemeId { get; set; }
        /// <summary>
        /// 网站
        /// </summary>
        public string Website { get; set; }
    }
}
