using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 微信接口：获取接口调用凭证
    /// </summary>
    public static class WxCode
    {
        private const string TokenUrl = "https://api.weixin.qq.com/cgi-bin/token?grant_type=client_credential&appid={0}&secret={1}";

        /// <summary>
        /// 小程序 access_token（失败时为空）
        /// </summary>
        public static string GetAccessToken(string appId, string secret)
        {
            return GetGzhAccessToken(appId, secret)?.Access_token;
        }

        /// <summary>
        /// 公众号 access_token；微信返回 {"access_token":"...","expires_in":7200}，失败返回 {"errcode":..,"errmsg":..}
        /// </summary>
        public static AccessToken GetGzhAccessToken(string appId, string secret)
        {
            string result = CommonFun.HttpGetUrl(string.Format(TokenUrl, appId, secret));
            JObject json = JsonConvert.DeserializeObject<JObject>(result);
            if (json?["access_token"] == null) return null;
            return new AccessToken { Access_token = json["access_token"].ToString(), Expires_in = json.Value<int?>("expires_in") ?? 0 };
        }
    }
}
