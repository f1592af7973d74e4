namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 微信登录参数
    /// </summary>
    public class WeiXinAccessTokenModel
    {
        /// <summary>
        /// 小程序 openid
        /// </summary>
        public string APPOPENID { get; set; }
        /// <summary>
        /// AppID
        /// </summary>
        public string Appid { get; set; }
        /// <summary>
        /// 代码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 公司
        /// </summary>
        public string Company { get; set; }
        /// <summary>
        /// 国家ID
        /// </summary>
        public long? CountryId { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public string CustomerId { get; set; }
        /// <summary>
        /// 客户代码
        /// </summary>
        public string CustomerNumber { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string Email { get; set; }
        /// <summary>
        /// 登录密码（MD5）
        /// </summary>
        public string Pwd { get; set; }
        /// <summary>
        /// 业务员ID
        /// </summary>
        public string SaleerId { get; set; }
        /// <summary>
        /// 密钥
        /// </summary>
        public string Secret { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Tel { get; set; }
        /// <summary>
        /// access_token
        /// </summary>
        public string access_token { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string avatarUrl { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string nickName { get; set; }
        /// <summary>
        /// openid
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// unionid
        /// </summary>
        public string unionid { get; set; }
    }
}
