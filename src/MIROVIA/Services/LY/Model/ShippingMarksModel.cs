using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 唛头（收货人资料）
    /// </summary>
    public class ShippingMarksModel : BaseModel
    {
        /// <summary>
        /// 唛头ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 唛头编码
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 类型（国内/国外）
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 标签（自提等）
        /// </summary>
        public string Tag { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客户唛头编码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public long? CompanyId { get; set; }
        /// <summary>
        /// 公司简称
        /// </summary>
        public string ShortCompanyName { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public long? SaleerId { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 收货国家ID
        /// </summary>
        public long? ShipToCountry { get; set; }
        /// <summary>
        /// 收货州/省
        /// </summary>
        public string ShipToState { get; set; }
        /// <summary>
        /// 收货城市
        /// </summary>
        public string ShipToCity { get; set; }
        /// <summary>
        /// 收货地址
        /// </summary>
        public string ShipToAddr { get; set; }
        /// <summary>
        /// 收货邮编
        /// </summary>
        public string ShipToPostCode { get; set; }
        /// <summary>
        /// 收货联系人
        /// </summary>
        public string ShipToContact { get; set; }
        /// <summary>
        /// 收货电话
        /// </summary>
        public string ShipToTel { get; set; }
        /// <summary>
        /// 收货邮箱
        /// </summary>
        public string ShipToEmail { get; set; }
        /// <summary>
        /// 重复时是否仍保存（1=是）
        /// </summary>
        public string IsSave { get; set; }
        /// <summary>
        /// 查询方式（GetFirst=取第一条）
        /// </summary>
        public string MethodTypeName { get; set; }
        /// <summary>
        /// 登录公司标识
        /// </summary>
        public string Ticket { get; set; }
        /// <summary>
        /// 访问令牌
        /// </summary>
        public string Token { get; set; }
        public string CustomerName { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        /// <summary>
        /// 收货国家
        /// </summary>
        public string ShipToCountryName { get; set; }
        /// <summary>
        /// 收货区域
        /// </summary>
        public string ShipToArea { get; set; }
        /// <summary>
        /// 街道
        /// </summary>
        public string Street { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public string SalesMan { get; set; }
        /// <summary>
        /// 收货公司
        /// </summary>
        public string ReceveCompany { get; set; }
        /// <summary>
        /// 助记码
        /// </summary>
        public string MnemonicCode { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 是否默认地址
        /// </summary>
        public string IsDefault { get; set; }
        /// <summary>
        /// 自提点ID
        /// </summary>
        public long? SELFPICKUPPOINTID { get; set; }
    }
}
