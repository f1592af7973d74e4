using System;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户收货地址视图
    /// </summary>
    public class V_CustomerAddressModel : BaseModel
    {
        /// <summary>
        /// 联系人
        /// </summary>
        public string Contact { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 标签
        /// </summary>
        public string Tag { get; set; }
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
        /// 国家ID
        /// </summary>
        public long? CountryId { get; set; }
        /// <summary>
        /// 国家名称
        /// </summary>
        public string CountryName { get; set; }
        /// <summary>
        /// 国家英文名
        /// </summary>
        public string CountryNameEn { get; set; }
        /// <summary>
        /// 国家代码
        /// </summary>
        public string CountryNumber { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName { get; set; }
        /// <summary>
        /// 客户代码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }
        public string FSHIPPINGIDS { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 是否默认
        /// </summary>
        public string IsDefault { get; set; }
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
        /// 街道
        /// </summary>
        public string STREET { get; set; }
        /// <summary>
        /// 区
        /// </summary>
        public string ShipToArea { get; set; }
        /// <summary>
        /// 州
        /// </summary>
        public int? State { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public int? TYPE { get; set; }
    }
}
