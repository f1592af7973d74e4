namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 微信用户信息（网页授权用户信息、公众号关注者信息）
    /// </summary>
    public class WxUserInfo
    {
        public string openid { get; set; }
        public string unionid { get; set; }
        public string nickName { get; set; }
        public string headimgurl { get; set; }
    }
}
