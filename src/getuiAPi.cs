/*
 * Sends one notification in two REST calls. First it obtains a token by signing appKey +
 * millisecond timestamp + masterSecret with SHA-256. Then it pushes to the client id with that
 * token as a header. It returns true only when the reply's "code" is 0.
 */
using System;
using System.Collections.Generic;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 个推 App 消息推送：按 ClientId 推单条通知，先取鉴权 token 再推送。
    /// 应用参数取自配置 GeTuiAppId、GeTuiAppKey、GeTuiMasterSecret；未配置时不推送，返回 false。
    /// </summary>
    public static class getuiAPi
    {
        private const string BaseUrl = "https://restapi.getui.com/v2/";

        /// <summary>
        /// 推送单条通知（Title 标题，Boby 内容），推送成功返回 true
        /// </summary>
        public static bool GeTuiPushToSingle(AppletMessageModel model)
        {
            string appId = ConfigHelper.GetConfigValue("GeTuiAppId");
            string appKey = ConfigHelper.GetConfigValue("GeTuiAppKey");
            string masterSecret = ConfigHelper.GetConfigValue("GeTuiMasterSecret");
            if (model == null || string.IsNullOrWhiteSpace(model.ClientId) || appId == "" || appKey == "" || masterSecret == "")
            {
                return false;
            }
            // Milliseconds since the Unix epoch in UTC, as text.
            string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
            string auth = CommonFun.HttpPostData(BaseUrl + appId + "/auth", JsonConvert.SerializeObject(new
            {
                sign = CommonFun.GetSHA256HashFromString(appKey + timestamp + masterSecret),
                timestamp,
                appkey = appKey
            }));
            // A reply without "data" gives a null token and returns false; a reply that is not
            // JSON throws to the caller.
            string token = (string)JObject.Parse(auth)["data"]?["token"];
            if (string.IsNullOrEmpty(token))
            {
                return false;
            }
            string result = CommonFun.HttpPostData(BaseUrl + appId + "/push/single/cid", JsonConvert.SerializeObject(new
            {
                request_id = Guid.NewGuid().ToString("N"),
                audience = new { cid = new[] { model.ClientId } },
                push_message = new { notification = new { title = model.Title, body = model.Boby, click_type = "startapp" } }
            }), headers: new Dictionary<string, string> { { "token", token } });
            // A numeric 0 in the reply converts to the string "0", so it matches.
            return (string)JObject.Parse(result)["code"] == "0";
        }
    }
}
