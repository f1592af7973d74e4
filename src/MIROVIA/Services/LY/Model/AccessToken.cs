namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// 微信接口调用凭证
    /// </summary>
    public class AccessToken
    {
        /// <summary>
        /// 凭证
        /// </summary>
        public string Access_token { get; set; }
        /// <summary>
        /// 有效秒数
        /// </summary>
        public int Expires_in { get; set; }
        /// <summary>
        /// 网页授权用户的 openid
        /// </summary>
        public string openid { get; set; }
        /// <summary>
        /// 网页授权用户的 unionid
        /// </summary>
        public string unionid { get; set; }
    }
}
