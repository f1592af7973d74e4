namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 微信登录参数
    /// </summary>
    public class WeiXinAccessTokenModel
    {
        public string APPOPENID { get; set; }
        public string Appid { get; set; }
        public string Code { get; set; }
        public string Company { get; set; }
        public long? CountryId { get; set; }
        public string CustomerId { get; set; }
        public string CustomerNumber { get; set; }
        public string Email { get; set; }
        public string Pwd { get; set; }
        public string SaleerId { get; set; }
        public string Secret { get; set; }
        public string Tel { get; set; }
        public string access_token { get; set; }
        public string avatarUrl { get; set; }
        public string nickName { get; set; }
        public string openid { get; set; }
        public string type { get; set; }
        public string unionid { get; set; }
    }
}
