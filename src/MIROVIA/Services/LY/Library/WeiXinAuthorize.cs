/*
 * Exchanges a mini-program login code with WeChat for the user's openid and session key, filling
 * both properties in the constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 小程序登录凭证校验：用 wx.login 的 code 换 openid 与 session_key
    /// </summary>
    public class WeiXinAuthorize
    {
        private const string Code2SessionUrl = "https://api.weixin.qq.com/sns/jscode2session?appid={0}&secret={1}&js_code={2}&grant_type=authorization_code";

        /// <summary>
        /// 用户在小程序的 openid（校验失败为空）
        /// </summary>
        public string openId { get; private set; }

        /// <summary>
        /// 会话密钥
        /// </summary>
        public string SessionKey { get; private set; }

        public WeiXinAuthorize(string code, string state, string appId, string secret, string accessToken)
        {
            // A blank code sends no request and leaves both properties null.
            if (string.IsNullOrWhiteSpace(code)) return;
            JObject json = JsonConvert.DeserializeObject<JObject>(CommonFun.HttpGetUrl_NoUrlDecode(string.Format(Code2SessionUrl, appId, secret, code)));
            // An error reply has no openid or session_key, so both values come out null instead of
            // throwing.
            openId = json?.Value<string>("openid");
            SessionKey = json?.Value<string>("session_key");
        }
    }
}
