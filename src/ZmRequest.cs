/*
 * Builds signed form POSTs. Sign adds appKey, code, version and a timestamp, then takes MD5 of
 * appSecret + every key and value pair sorted by key + appSecret, and sets the result as sign.
 * getToken signs an empty set; request signs a copy of the business data with the token added, so
 * setToken has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using MIROVIA.Services.LY.Library;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.DAL
{
    /// <summary>
    /// 万里富接口的签名请求：appKey、接入代码、版本、时间戳（取到后再加 token）与业务参数一起，
    /// 按参数名排序拼接“名+值”，首尾加 appSecret 取 MD5（大写）作 sign，以表单 POST 发送
    /// </summary>
    public class ZmRequest
    {
        private readonly string appKey;
        private readonly string appSecret;
        private readonly string code;
        private readonly string version;
        private string token;
        /// <summary>
        /// setDatas keeps the caller's dictionary itself, but request signs a copy, so the caller's
        /// entries are not altered.
        /// </summary>
        private Dictionary<string, string> datas = new Dictionary<string, string>();

        /// <param name="appKey">应用Key</param>
        /// <param name="appSecret">应用密钥（只参与签名，不发送）</param>
        /// <param name="code">接入代码</param>
        /// <param name="version">接口版本</param>
        public ZmRequest(string appKey, string appSecret, string code, string version)
        {
            this.appKey = appKey;
            this.appSecret = appSecret;
            this.code = code;
            this.version = version;
        }

        /// <summary>
        /// 获取token：签名后的应用参数 POST 到 url，返回 body.accessToken；result_code 不为0时抛出返回的 message
        /// </summary>
        public string getToken(string url)
        {
            Root root = JsonConvert.DeserializeObject<Root>(Post(url, Sign(new Dictionary<string, string>())));
            if (root.result_code != 0)
            {
                throw new Exception(root.message);
            }
            return (string)root.body.accessToken;
        }

        public void setToken(string token)
        {
            this.token = token;
        }

        public void setDatas(Dictionary<string, string> datas)
        {
            this.datas = datas;
        }

        /// <summary>
        /// 发送请求：业务参数加 token 签名后以表单 POST 发送（调用方都用 POST）；返回响应文本
        /// </summary>
        public string request(string url, string method)
        {
            return Post(url, Sign(new Dictionary<string, string>(datas) { ["token"] = token }));
        }

        private static string Form(Dictionary<string, string> param)
        {
            // Each key and value is percent-encoded; null values are sent as empty.
            return string.Join("&", param.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        private static string Post(string url, Dictionary<string, string> param)
        {
            return CommonFun.HttpPostData(url, Form(param), Encoding.UTF8, "application/x-www-form-urlencoded");
        }

        private Dictionary<string, string> Sign(Dictionary<string, string> param)
        {
            param["appKey"] = appKey;
            param["code"] = code;
            param["version"] = version;
            // The same local-time string is both signed and sent.
            param["timestamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Ordinal order puts uppercase before lowercase: appKey, code, timestamp, token,
            // version. The plain text is appSecret + "appKey" + key value + "code" + code ... +
            // appSecret. sign is added afterwards, so it is not part of its own input.
            string plain = appSecret + string.Concat(param.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + p.Value)) + appSecret;
            param["sign"] = EncryDecryHelper.MD5ToString(plain);
            return param;
        }
    }
}
