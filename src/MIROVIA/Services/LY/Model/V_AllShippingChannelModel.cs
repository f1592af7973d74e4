namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 全部快递渠道（含运输方式、供应商）
    /// </summary>
    public class V_AllShippingChannelModel : BaseModel
    {
        /// <summary>
        /// 渠道ID
        /// </summary>
        public long? ShippingChannelId { get; set; }
        /// <summary>
        /// 运输方式ID
        /// </summary>
        public long? ShippingMethodId { get; set; }
        /// <summary>
        /// 运输方式
        /// </summary>
        public string ShippingMethodName { get; set; }
        /// <summary>
        /// 渠道供应商ID
        /// </summary>
        public long? ChannelSupplierId { get; set; }
        /// <summary>
        /// 渠道类型
        /// </summary>
        public string ChannelType { get; set; }
        /// <summary>
        /// 渠道编码
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 渠道名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 英文名称
        /// </summary>
        public string EName { get; set; }
        /// <summary>
        /// 是否上线
        /// </summary>
        public string IsOnLine { get; set; }
        /// <summary>
        /// 时效
        /// </summary>
        public string Timeliness { get; set; }
        /// <summary>
        /// 货物类型
        /// </summary>
        public string GoodsType { get; set; }
        /// <summary>
        /// 寄件限制
        /// </summary>
        public string MailLimit { get; set; }
        /// <summary>
        /// 线路特点
        /// </summary>
        public string LineFeature { get; set; }
        /// <summary>
        /// 渠道Logo
        /// </summary>
        public string ShippingChannelLogo { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int? Seq { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 限重
        /// </summary>
        public decimal? LimitWeight { get; set; }
        /// <summary>
        /// 适用公司ID，逗号分隔
        /// </summary>
        public string CompanyIds { get; set; }
        /// <summary>
        /// 计费方式：1按体积（海运价目表） 其它按重量（空运价目表）
        /// </summary>
        public int? BillingMethod { get; set; }
        /// <summary>
        /// 国家ID
        /// </summary>
        public long? CountryId { get; set; }
        /// <summary>
        /// Id
        /// </summary>
        public long? Id { get; set; }
    }
}
