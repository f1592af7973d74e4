namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 微信用户信息（网页授权用户信息、公众号关注者信息）
    /// </summary>
    public class WxUserInfo
    {
        /// <summary>
        /// openid
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// unionid
        /// </summary>
        public string unionid { get; set; }
        /// <summary>
        /// 昵称
        /// </summary>
        public string nickName { get; set; }
        /// <summary>
        /// 头像
        /// </summary>
        public string headimgurl { get; set; }
    }
}
