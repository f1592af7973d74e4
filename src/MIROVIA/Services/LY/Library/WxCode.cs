/*
 * Wraps WeChat HTTP APIs for app access tokens, web OAuth tokens, user profiles and follower
 * lists. Each method formats a URL template, makes one GET through CommonFun and maps the JSON
 * reply. Failures come back as null or as an empty model rather than an exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 微信接口：接口调用凭证、网页授权、用户信息、关注者列表
    /// </summary>
    public static class WxCode
    {
        private const string TokenUrl = "https://api.weixin.qq.com/cgi-bin/token?grant_type=client_credential&appid={0}&secret={1}";

        /// <summary>
        /// 小程序 access_token（失败时为空）
        /// </summary>
        public static string GetAccessToken(string appId, string secret)
        {
            // Delegates to the two-argument GetGzhAccessToken and yields null when that returns
            // null.
            return GetGzhAccessToken(appId, secret)?.Access_token;
        }

        /// <summary>
        /// 公众号 access_token；微信返回 {"access_token":"...","expires_in":7200}，失败返回 {"errcode":..,"errmsg":..}
        /// </summary>
        public static AccessToken GetGzhAccessToken(string appId, string secret)
        {
            string result = CommonFun.HttpGetUrl(string.Format(TokenUrl, appId, secret));
            JObject json = JsonConvert.DeserializeObject<JObject>(result);
            // An error reply has no access_token, so the method returns null.
            if (json?["access_token"] == null) return null;
            // A missing expires_in becomes 0.
            return new AccessToken { Access_token = json["access_token"].ToString(), Expires_in = json.Value<int?>("expires_in") ?? 0 };
        }

        private const string OAuthTokenUrl = "https://api.weixin.qq.com/sns/oauth2/access_token?appid={0}&secret={1}&code={2}&grant_type=authorization_code";
        private const string SnsUserInfoUrl = "https://api.weixin.qq.com/sns/userinfo?access_token={0}&openid={1}&lang=zh_CN";
        private const string UserInfoUrl = "https://api.weixin.qq.com/cgi-bin/user/info?access_token={0}&openid={1}&lang=zh_CN";
        private const string FollowUserUrl = "https://api.weixin.qq.com/cgi-bin/user/get?access_token={0}&next_openid={1}";

        /// <summary>
        /// 网页授权：用 code 换 access_token、openid、unionid；失败返回 {"errcode":..,"errmsg":..}，此时各值为空
        /// </summary>
        public static AccessToken GetGzhAccessToken(string appId, string secret, string code)
        {
            string result = CommonFun.HttpGetUrl_NoUrlDecode(string.Format(OAuthTokenUrl, appId, secret, code));
            // Deserializes the reply directly, so on an error reply only the fields that map onto
            // AccessToken get values. A null result is replaced by an empty AccessToken.
            return JsonConvert.DeserializeObject<AccessToken>(result) ?? new AccessToken();
        }

        /// <summary>
        /// 网页授权用户信息（昵称、头像、unionid）
        /// </summary>
        public static WxUserInfo GetUserInfo(string accessToken, string openId)
        {
            return JsonConvert.DeserializeObject<WxUserInfo>(CommonFun.HttpGetUrl_NoUrlDecode(string.Format(SnsUserInfoUrl, accessToken, openId))) ?? new WxUserInfo();
        }

        /// <summary>
        /// 公众号关注者信息（含 unionid）
        /// </summary>
        public static WxUserInfo GetUserInfo_F(string accessToken, string openId)
        {
            return JsonConvert.DeserializeObject<WxUserInfo>(CommonFun.HttpGetUrl_NoUrlDecode(string.Format(UserInfoUrl, accessToken, openId))) ?? new WxUserInfo();
        }

        /// <summary>
        /// 公众号关注者列表（一次最多 10000 个 openid）
        /// </summary>
        public static FollowUser FollowUserList(string accessToken, string nextOpenId = "")
        {
            // An empty nextOpenId starts from the first follower. To get the next page, pass the
            // next_openid from the previous reply.
            return JsonConvert.DeserializeObject<FollowUser>(CommonFun.HttpGetUrl_NoUrlDecode(string.Format(FollowUserUrl, accessToken, nextOpenId))) ?? new FollowUser();
        }
    }
}
