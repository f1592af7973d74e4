namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户收货地址
    /// </summary>
    public class CustomerAddressModel
    {
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 区
        /// </summary>
        public string Area { get; set; }
        /// <summary>
        /// 城市
        /// </summary>
        public string City { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string Contact { get; set; }
        /// <summary>
        /// 国家ID
        /// </summary>
        public long? CountryId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户代码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 是否默认
        /// </summary>
        public string IsDefault { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// 邮编
        /// </summary>
        public string PostCode { get; set; }
        /// <summary>
        /// 收件公司
        /// </summary>
        public string ReceveCompany { get; set; }
        /// <summary>
        /// 自提点ID
        /// </summary>
        public long? SELFPICKUPPOINTID { get; set; }
        /// <summary>
        /// 州
        /// </summary>
        public string State { get; set; }
        /// <summary>
        /// 街道
        /// </summary>
        public string Street { get; set; }
        /// <summary>
        /// 标签
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// 票据
        /// </summary>
        public string Ticket { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string type { get; set; }
    }
}
