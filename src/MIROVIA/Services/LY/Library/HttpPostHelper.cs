/*
 * Thin wrappers that put the content type into the header dictionary and then delegate to
 * CommonFun's GET and POST helpers with UTF-8 or a caller-chosen encoding.
 */
using System.Collections.Generic;
using System.Text;
using MIROVIA.Services.LY.Model;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// HTTP 调用（带请求头）
    /// </summary>
    public static class HttpPostHelper
    {
        /// <summary>
        /// GET，返回响应文本
        /// </summary>
        public static string HttpGet(string url, string contentType, Dictionary<string, string> headers = null)
        {
            // Copies the caller's headers so that adding Content-Type never changes the dictionary
            // the caller passed in.
            Dictionary<string, string> all = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
            // The copy uses the default case-sensitive comparer, so a caller key spelled
            // "content-type" does not stop Content-Type from being added.
            if (!string.IsNullOrEmpty(contentType) && !all.ContainsKey("Content-Type")) all["Content-Type"] = contentType;
            return CommonFun.HttpGetUrl_NoUrlDecode(url, Encoding.UTF8, all);
        }

        /// <summary>
        /// POST 文本（按 encoding 编码为字节发送），返回响应文本；HTTP 错误时返回错误响应的内容
        /// </summary>
        public static string HttpPostDataToByte(string url, string data, Encoding encoding, string contentType, Dictionary<string, string> headers = null)
        {
            return CommonFun.NewHttpPostData(url, data, encoding, contentType, headers);
        }
    }
}
