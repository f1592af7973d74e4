using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Http;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 客户
    /// </summary>
    public class CustomerModel : BaseModel
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public long? CustomerId { get; set; }
        /// <summary>
        /// 客服ID
        /// </summary>
        public long? CustServiceId { get; set; }
        /// <summary>
        /// accesstoken
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 客户所属用户ID
        /// </summary>
        public long? KHUserId { get; set; }
        /// <summary>
        /// 客户所属用户名
        /// </summary>
        public string KHUserName { get; set; }
        /// <summary>
        /// 提货地址ID
        /// </summary>
        public long? SHAdssId { get; set; }
        /// <summary>
        /// 提货地址
        /// </summary>
        public string Consignees { get; set; }
        /// <summary>
        /// 乐橙openid
        /// </summary>
        public string LineOpenId { get; set; }
        /// <summary>
        /// 抖音openid
        /// </summary>
        public string TikTokOpenId { get; set; }
        /// <summary>
        /// 第三方codeType 目前抖音的crm为default，小程序为applet
        /// </summary>
        public string ThirdpartySsoType { get; set; }
        /// <summary>
        /// 会员号码
        /// </summary>
        public string MemberNumber { get; set; }
        /// <summary>
        /// 是否KOL 1是 0否
        /// </summary>
        public int? KOL { get; set; }
        /// <summary>
        /// 域账号登录密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 旧密码
        /// </summary>
        public string OldPassword { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string Mobile { get; set; } = "";

        /// <summary>
        /// 绑定办公社账号
        /// </summary>
        public string BindOperatingSocietyAccount { get; set; }

        /// <summary>
        /// 自动登录token
        /// </summary>
        public string AutoLoginToken { get; set; }
        /// <summary>
        /// Free-text message carried alongside the customer data; the code shown neither reads nor
        /// sets it.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 绑定的手机App验证码
        /// </summary>
        public string BindMobileAppMobileValiCode { get; set; }
        /// <summary>
        /// 绑定的手机App手机验证码获取时间
        /// </summary>
        public string BindMobileAppMobileValiCodeGetDate { get; set; }
        /// <summary>
        /// 绑定的手机App手机验证码token
        /// </summary>
        public string BindMobileAppsmssecTkn { get; set; }
        /// <summary>
        /// 绑定的手机App登录token
        /// </summary>
        public string MobileAppLoginToken { get; set; }
        /// <summary>
        /// Separate from Token and MobileAppLoginToken; the code shown neither reads nor sets this
        /// one.
        /// </summary>
        public string AccessToken { get; set; }
        /// <summary>
        /// 客户所属用户ID
        /// </summary>
        public long? UserId { get; set; }
        /// <summary>
        /// 客户所属用户名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 默认=0，后期根据配置配置
        /// </summary>
        public decimal? AdditionCoefficient { get; set; }


        /// <summary>
        /// 客户所属机构ID
        /// </summary>
        public long? OrgId { get; set; }
        /// <summary>
        /// 小程序登录code
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 企业微信客户ID
        /// </summary>
        public long? WXQYCustomerId { get; set; }
        /// <summary>
        /// 企业微信生成的外部客户唯一Id
        /// </summary>
        public string WXQYExternalUserId { get; set; }
        /// <summary>
        /// 客户所属机构名称
        /// </summary>
        public string OrgName { get; set; }
        /// <summary>
        /// 提货方式ID
        /// </summary>
        public long? GetWayId { get; set; }
        /// <summary>
        /// 提货方式名称
        /// </summary>
        public string GetWayName { get; set; }
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string BusinessName { get; set; }
        /// <summary>
        /// 业务员ID（核算员）
        /// </summary>
        public long?  BusinessId { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public long? Id { get; set; }
        /// <summary>
        /// 客户注销状态 0否 1是
        /// </summary>
        public string IsLock { get; set; } = "0";
        /// <summary>
        /// 客户编码
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 手机号码
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 验证码
        /// </summary>
        public string AuthCode { get; set; }
        /// <summary>
        /// 微信号
        /// </summary>
        public string WeiXinNO { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string ImageUrl { get; set; } = "";

        /// <summary>
        /// 客户的账期（几天结算）
        /// </summary>
        public decimal? Periodofpayment { get; set; }


        /// <summary>
        /// 下单默认使用的币别
        /// </summary>
        public long? CurrencyId { get; set; }
        /// <summary>
        /// 下单默认使用的币别
        /// </summary>
        public string CurrencyName { get; set; }
        /// <summary>
        /// 币别处理
        /// </summary>
        public string SysMBOL { get; set; }
        /// <summary>
        /// CRM销售员ID
        /// </summary>
        public long? SaleerId { get; set; }
        /// <summary>
        /// CRM销售员姓名
        /// </summary>
        public string SaleerName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 客户所属公司
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// 所属公司信息
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 禁用状态
        /// </summary>
        public string ForbidStatus { get; set; }

        /// <summary>
        /// 禁用人ID
        /// </summary>
        public long? ForbidderId { get; set; }
        /// <summary>
        /// 禁用人
        /// </summary>
        public string ForbidderName { get; set; }
        /// <summary>
        /// 禁用日期
        /// </summary>
        public DateTime? Forbiddate { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModiferId { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string ModiferName { get; set; }
        /// <summary>
        /// 修改日期
        /// </summary>
        public DateTime? ModifyDate { get; set; }
        /// <summary>
        /// 创建人ID
        /// </summary>
        public long? CreaterId { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string CreaterName { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime? CreateDate { get; set; }
        /// <summary>
        /// 返佣人ID
        /// </summary>
        public long? ReturnId { get; set; }
        /// <summary>
        /// 返佣人姓名
        /// </summary>
        public string ReturnName { get; set; }
        /// <summary>
        /// 客户属性 0 终端客户 1 渠道客户 2 外购渠道
        /// </summary>    
        public CustomerAttribute CustomerAttribute { get; set; }
        /// <summary>
        /// 推荐人CRM客户Id或电商视图userId
        /// </summary>
        public string Referrer { get; set; }
        /// <summary>
        /// 是否线上客户
        /// </summary>
        public string OnlineCustomer { get; set; }
        /// <summary>
        /// Uploaded file bound from a form request; it is not a column of V_BD_Customer.
        /// </summary>
        public IFormFile File { get; set; }
        /// <summary>
        /// Several company ids, separate from the single Company value that CustomerRelateCompany
        /// checks against T_BD_COMPANY.FID.
        /// </summary>
        public long[] CompanyIds { get; set; }
        /// <summary>
        /// Kept as a string, not a bool, so it can map a text column directly.
        /// </summary>
        public string Remindersflag { get; set; } 
        /// <summary>
        /// Returned by QueryCustomerNumber from the AREACODE column of V_BD_Customer.
        /// </summary>
        public string AREACODE { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>
        public string GuanJianZi { get; set; } = "";

        /// <summary>
        /// 中转要求
        /// </summary>
        public string ZhongZhuanLiXiang { get; set; } = "";

        /// <summary>
        /// 清关数据
        /// </summary>
        public string QingGuanFenLe { get; set; } = "";
        
        /// <summary>
        /// Result object carried with the model rather than a stored column.
        /// </summary>
        public OperationResult File1
        {
            get; set;
        }

        /// <summary>
        /// 客户属性:0 终端客户
        /// </summary>
        public string Zero { get; set; } = "0";
        /// <summary>
        /// 客户属性:1 渠道客户
        /// </summary>
        public string One { get; set; } = "1";
        /// <summary>
        /// 客户属性:2 外购渠道
        /// </summary>
        public string Two { get; set; } = "2";
        /// <summary>
        /// 直客
        /// </summary>
        public string Zk { get; set; } = "直客";
        /// <summary>
        /// 渠道
        /// </summary>
        public string Qd { get; set; } = "渠道";
        /// <summary>
        /// 专线
        /// </summary>
        public string Zx { get; set; } = "专线";
        /// <summary>
        /// 付结算单后付款天数
        /// </summary>
        public int? InsertDays { get; set; }
        /// <summary>
        /// 字段设置权限
        /// </summary>
        public List<string> Permissions { get; set; }
        /// <summary>
        /// 核算员名称
        /// </summary>
        public string AccountingName { get; set; } = null;
        /// <summary>
        /// 核算员ID
        /// </summary>
        public long? AccountingId { get; set; } = null;
        /// <summary>
        /// Kept as a string, like IsLock, rather than a bool.
        /// </summary>
        public string IsBillingPaid { get; set; } = null;

        /// <summary>
        /// 代理客户 是/否
        /// </summary>
        public string IsAgent { get; set; }

        /// <summary>
        /// 其它币种换RMB汇率
        /// </summary>
        public decimal? OtherExchangeRMBRate { get; set; }

        /// <summary>
        /// RMB换其它币种汇率
        /// </summary>
        public decimal? RMBExchangeOtherRate { get; set; }


        /// <summary>
        /// Mapped by QueryCustomerNumber from the ISSHOWVLOUNM column; Dapper matches column names
        /// without regard to case.
        /// </summary>
        public int? IsSHOWVLOUNM { get; set; }


        /// <summary>
        /// Filled from V_BD_Customer in QueryCustomerNumber, next to CompanyName.
        /// </summary>
        public string ShortCompanyName { get; set; }


        /// <summary>
        /// Filled by QueryCustomerNumber.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Filled by QueryCustomerNumber together with SchemeName. Both are strings, even where the
        /// view holds a numeric id.
        /// </summary>
        public string SchemeId { get; set; }

        /// <summary>
        /// Display name paired with SchemeId.
        /// </summary>
        public string SchemeName { get; set; }

        /// <summary>
        /// Spelled differently from Number. QueryCustomerNumber selects no column with this name,
        /// so that query leaves it null.
        /// </summary>
        public string CoustomerNumber { get; set; }

        /// <summary>
        /// Not selected by QueryCustomerNumber, so that query leaves it null.
        /// </summary>
        public string ServerCode { get; set; }
        /// <summary>
        /// 登录密码（MD5）
        /// </summary>
        public string Pwd { get; set; }
        /// <summary>
        /// 对外接口令牌（FCUSTOMERTOKEN）
        /// </summary>
        public string CustomerToken { get; set; }

        /// <summary>
        /// 公司ID（查询条件，逗号分隔）
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// 国家ID
        /// </summary>
        public long? Country { get; set; }

        /// <summary>
        /// 公众号 openid
        /// </summary>
        public string OpenId { get; set; }

        /// <summary>
        /// 小程序 openid
        /// </summary>
        public string APPOPENID { get; set; }

        /// <summary>
        /// PC 网站应用 openid
        /// </summary>
        public string PcOpenId { get; set; }

        /// <summary>
        /// 微信 unionid
        /// </summary>
        public string UnionId { get; set; }

        /// <summary>
        /// 小程序会话密钥
        /// </summary>
        public string SessionKey { get; set; }

        /// <summary>
        /// 登录方式
        /// </summary>
        public string LoginType { get; set; }

        /// <summary>
        /// 是否首次登录
        /// </summary>
        public string IsFirst { get; set; }

        /// <summary>
        /// 是否需要补全资料（1是）
        /// </summary>
        public string IsUpdate { get; set; }

        /// <summary>
        /// 是否积分客户（1是）
        /// </summary>
        public int? IsIntegral { get; set; }

        /// <summary>
        /// 是否推送消息
        /// </summary>
        public bool? IsPush { get; set; }

        /// <summary>
        /// 是否含税（是/否）
        /// </summary>
        public string IsTax { get; set; }

        /// <summary>
        /// 推荐人带来的价格方案
        /// </summary>
        public long? REFERENCEPROGRAMME { get; set; }

        /// <summary>
        /// 给被推荐客户的价格方案
        /// </summary>
        public long? FORREFERRERDISCOUNT { get; set; }

        /// <summary>
        /// 会员折扣
        /// </summary>
        public decimal? MemberDiscount { get; set; }

        /// <summary>
        /// 重量返佣
        /// </summary>
        public decimal? WeightRebate { get; set; }

        /// <summary>
        /// 体积返佣
        /// </summary>
        public decimal? VolumeRebate { get; set; }

        /// <summary>
        /// 总体积价
        /// </summary>
        public decimal? TotalVolPrice { get; set; }

        /// <summary>
        /// 体积单价
        /// </summary>
        public decimal? VolUnitPrice { get; set; }

        /// <summary>
        /// MG 体积单价
        /// </summary>
        public decimal? MgVolUnitPrice { get; set; }

        /// <summary>
        /// 重量单价
        /// </summary>
        public decimal? WeightPrice { get; set; }

        /// <summary>
        /// 修改人ID
        /// </summary>
        public long? ModifierId { get; set; }

        /// <summary>
        /// 头像
        /// </summary>
        public string PicUrl { get; set; }

        /// <summary>
        /// 公众号二维码图片
        /// </summary>
        public string publicImg { get; set; }

        /// <summary>
        /// 运输方式
        /// </summary>
        public string ShippingMethodName { get; set; }

        /// <summary>
        /// 公司营业执照
        /// </summary>
        public string 公司营业执照 { get; set; }

        /// <summary>
        /// 身份证号
        /// </summary>
        public string 身份证号 { get; set; }
        /// <summary>
        /// 个推ClientId
        /// </summary>
        public string ClientId { get; set; }
    }

    /// <summary>
    /// The numbers are stored values and match the Zero/One/Two strings on CustomerModel.
    /// Renumbering them changes the meaning of existing rows.
    /// </summary>
    public enum CustomerAttribute
    {
        /// <summary>
        /// 0 is also the default value of the CustomerAttribute property when nothing sets it.
        /// </summary>
        终端客户 = 0,
        /// <summary>
        /// Stored as 1.
        /// </summary>
        渠道客户 = 1,
        /// <summary>
        /// Stored as 2.
        /// </summary>
        外购渠道 = 2
    }
}
