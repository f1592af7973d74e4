using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户（视图）
    /// </summary>
    public class V_CustomerModel : CustomerModel
    {
        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public string CompanyId { get; set; }
        /// <summary>
        /// Country
        /// </summary>
        public long? Country { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CreateDate { get; set; }
        /// <summary>
        /// 币别ID
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// ID集合，逗号分隔
        /// </summary>
        public List<long> Ids { get; set; }
        /// <summary>
        /// IsBindWxGroup
        /// </summary>
        public int? IsBindWxGroup { get; set; }
        /// <summary>
        /// IsIntegral
        /// </summary>
        public int? IsIntegral { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// SaleerId
        /// </summary>
        public long? SaleerId { get; set; }
        /// <summary>
        /// WxGroupId
        /// </summary>
        public long? WxGroupId { get; set; }
        /// <summary>
        /// WxGroupName
        /// </summary>
        public string WxGroupName { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 收件人
        /// </summary>
        public string Consignees { get; set; }

        /// <summary>
        /// CorporateName
        /// </summary>
        public string CorporateName { get; set; }

        /// <summary>
        /// CountryName
        /// </summary>
        public string CountryName { get; set; }

        /// <summary>
        /// 币种名称
        /// </summary>
        public string CurrencyName { get; set; }

        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// MgVolUnitPrice
        /// </summary>
        public decimal? MgVolUnitPrice { get; set; }

        /// <summary>
        /// SaleerName
        /// </summary>
        public string SaleerName { get; set; }

        /// <summary>
        /// ShortCompanyName
        /// </summary>
        public string ShortCompanyName { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }

        /// <summary>
        /// TotalVolPrice
        /// </summary>
        public decimal? TotalVolPrice { get; set; }

        /// <summary>
        /// VolUnitPrice
        /// </summary>
        public decimal? VolUnitPrice { get; set; }

        /// <summary>
        /// WeightPrice
        /// </summary>
        public decimal? WeightPrice { get; set; }

        /// <summary>
        /// 是否生成DO号（1是）
        /// </summary>
        public int? IsHandleDO { get; set; }

        /// <summary>
        /// 是否生成发票号（1是）
        /// </summary>
        public int? IsHandleInvoice { get; set; }
    }
}
