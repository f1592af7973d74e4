using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Web;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using System.Dynamic;
using Microsoft.SqlServer.Server;
using System.Net.Http;
using System.Text.Json;
using System.Data.Common;
using Aliyun.OSS;
using System.Text.Json.Serialization;
using Quartz;
using log4net;

namespace MIROVIA.Services.LY.DAL.SF
{
    /// <summary>
    /// Fields mirror the courier's payment block and keep its lower-case names, so renaming a
    /// property changes the serialized key.
    /// </summary>
    class PaymentInfo
    {
        /*统一下单信息：*/
        public string payMethod { get; set; } //是 String(1) 支付方式
        public string payMonthCard { get; set; } //否 String(30) 月结卡号
        //支付方式为第三方支付时必填  支付方式 1：寄方付 2：收方付 3：第三方 默认值为 1 注： 月结卡号和第三发卡号、支付方式强绑定必须一起传入，校验规则如下： paytype=1  不能存在第三发卡号和业务指定付款双字段   paytype=2  不能存在第三发卡号和业务指定付款双字段   paytype=3  月结卡号和业务指定付款双字段都必须传值 
        public string taxPayMethod { get; set; }
    }

    /// <summary>
    /// Sender block for the courier order; per the field notes only address is required, and an
    /// empty country means a domestic shipment.
    /// </summary>
    class SenderInfo
    {
        //寄件人信息：
        public string contact { get; set; } //String(50) 寄件人联系人名称
        public string company { get; set; } //否 String(50) 寄件人公司名称
        public string country { get; set; } //否 String(2) 寄件人国家或地区二字代码（参考附件 ） 为空则默认发件过境内    
        public string postCode { get; set; } //否 String(20) 寄件人邮编
        public string regionFirst { get; set; }//否 String(60) 寄件人所在国家省 
        public string regionSecond { get; set; }//否 String(60) 寄件人所在省所辖城市 
        public string address { get; set; } //是 String(100) 寄件人详细地址
        public string phoneNo { get; set; } //String(30) 座机号码
    }
    class ReceiverInfo
    {
        public string email { get; set; } //否 String(50) 收件人邮箱
        public string company { get; set; } //否 String(50) 收件人公司名称
        public string contact { get; set; } //是 String(50) 收件人联系人名称
        public string country { get; set; } //是 String(2) 收件人国家或地区二字代码 （参考附件 ）
        public string postCode { get; set; } //否 String(20) 收件人邮编
        public string regionFirst { get; set; } //否 String(60) 收件人所在国家（地区）省 
        public string regionSecond { get; set; } //否 String(60) 收件人所在省所辖城市 
        public string address { get; set; } //是 String(100) 收件人详细地址
        public string phoneNo { get; set; } //否 String(30) 收件人手机号
    }
    /// <summary>
    /// Declared goods line; per the notes at least the Chinese or English name and the quantity
    /// must be set.
    /// </summary>
    class ParcelInfo
    {
        public string cName { get; set; } //是 String(50) 托寄物中文名
        public string name { get; set; } //是 String(50) 托寄物英文名  托寄物中英文名和数量必须有一个不能为空
        public string unit { get; set; } //否 String(20) 托寄物规格属性中文
        /// <summary>
        /// Nullable decimals let unset amounts, quantities and weights stay distinct from zero when
        /// the model is populated.
        /// </summary>
        public decimal? amount { get; set; } //否 Decimal(16,3) 申报价格
        public decimal? quantity { get; set; } //是 Decimal(16,2) 申报数量
        public string currency{ get; set; } //否 String(3) 报关/托寄物币别                                            
        public decimal? weight { get; set; } //否 Decimal(16,3) 托寄物重量
        public string originCountry { get; set; } //否 String(2) 产地代码，参考附件表  十三、国家代码长度只能为两位英文大写
    }

    public class DecryptMsgResult
    {
        public string msg { get; set; }        
        public dynamic data { get; set; }
        public bool success { get; set; }
    }

    public class apiResult
    {
        public string apiResultCode { get; set; }
        public string apiErrorMsg { get; set; }
        public string apiResultData { get; set; }
        public string apiTimestamp { get; set; }
    }

    /// <summary>
    /// Typed form of the token response, unlike apiResult which carries every field as a string.
    /// </summary>
    class ApiResponse
    {
        public int ApiResultCode { get; set; }
        public string ApiErrorMsg { get; set; }
        public ApiResultData ApiResultData { get; set; }
        public long ApiTimestamp { get; set; }
    }
    public class ApiResultData
    {
        /// <summary>
        /// ExpireIn is a plain int with no unit stated here; check the courier response before
        /// computing an expiry from it.
        /// </summary>
        public int ExpireIn { get; set; } 
        public string AccessToken { get; set; } 
    }
    public class SF_Model:Model.V_WayBillModel
    {
        public string ids { get; set; }
        /// <summary>
        /// 子单号
        /// </summary>
        public string ChildSfNos { get; set; }
        public string HavePrint { get; set; } 
        public string UserID { get; set; }
        public string Password { get; set; }
        public int PrintCount { get; set; } 
    }

    /// <summary>
    /// Process-wide static holder for the courier token and when it was taken; it has no locking,
    /// so concurrent jobs share and may overwrite it.
    /// </summary>
    public static class SF_Token_Cache 
    {
        public static string token { get; set; }

        /// <summary>
        /// Null time means no token has been cached yet.
        /// </summary>
        public static DateTime? time { get; set; }
    }
}
