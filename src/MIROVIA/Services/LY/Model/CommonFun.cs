/*
 * Wraps HttpWebRequest for text, form and file calls, and computes SHA-256 digests. Each public
 * HTTP helper builds a request with CreateRequest and runs it through Send, which buffers the
 * reply with ReadAll. The text helpers go through Post, which encodes the request and decodes the
 * response with one encoding. The helpers differ in verb, in Accept value, and in whether an error
 * status throws or yields its body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace MIROVIA.Services.LY.Model
{
    /// <summary>
    /// HTTP 调用与摘要工具
    /// </summary>
    public static class CommonFun
    {
        static CommonFun()
        {
            // The |= keeps protocols already enabled. The setting is process-wide and affects
            // every HttpWebRequest.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Dictionary headers are applied last and win: contentType "application/json" plus
        /// {"content-type": "text/xml"} sends text/xml. An empty contentType or accept leaves that
        /// header unset.
        /// </summary>
        private static HttpWebRequest CreateRequest(string url, string method, string contentType, Dictionary<string, string> headers, string accept)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = 100000;
            if (!string.IsNullOrEmpty(contentType)) request.ContentType = contentType;
            if (!string.IsNullOrEmpty(accept)) request.Accept = accept;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    // These three are restricted headers that HttpWebRequest refuses through the
                    // Headers collection, so they go to properties. Other keys go to Headers and
                    // overwrite any value with the same name.
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) request.ContentType = h.Value;
                    else if (h.Key.Equals("Accept", StringComparison.OrdinalIgnoreCase)) request.Accept = h.Value;
                    else if (h.Key.Equals("User-Agent", StringComparison.OrdinalIgnoreCase)) request.UserAgent = h.Value;
                    else request.Headers[h.Key] = h.Value;
                }
            }
            return request;
        }

        /// <summary>
        /// A null body writes nothing, which the GET helpers need. An empty array still sends
        /// Content-Length 0.
        /// </summary>
        private static byte[] Send(HttpWebRequest request, byte[] body, bool errorBody)
        {
            try
            {
                if (body != null)
                {
                    request.ContentLength = body.Length;
                    using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    return ReadAll(response);
            }
            catch (WebException ex) when (errorBody && ex.Response != null)
            {
                // Runs only when errorBody is true and the server sent an error status; that body
                // is returned like a success. Timeouts and other failures with no response still
                // throw, and every WebException propagates when errorBody is false.
                using (WebResponse response = ex.Response) return ReadAll(response);
            }
        }

        /// <summary>
        /// Buffers the whole body in memory, with no size limit.
        /// </summary>
        private static byte[] ReadAll(WebResponse response)
        {
            using (Stream s = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static string Post(string url, string method, string postData, Encoding encoding, string contentType, Dictionary<string, string> headers, string accept, bool errorBody)
        {
            // One encoding serves both directions: request text to bytes, and response bytes back
            // to text.
            encoding = encoding ?? Encoding.UTF8;
            HttpWebRequest request = CreateRequest(url, method, contentType, headers, accept);
            return encoding.GetString(Send(request, encoding.GetBytes(postData ?? ""), errorBody));
        }

        /// <summary>
        /// POST 文本（默认 application/json），返回响应文本；HTTP 错误时抛出 WebException
        /// </summary>
        public static string HttpPostData(string url, string postData, Encoding encoding = null, string contentType = "application/json", Dictionary<string, string> headers = null, string accept = "")
        {
            return Post(url, "POST", postData, encoding, contentType, headers, accept, false);
        }

        /// <summary>
        /// POST 文本，HTTP 错误时返回错误响应的内容（顺丰接口的错误信息在响应体中）
        /// </summary>
        public static string HttpPostData_SF(string url, string postData, Encoding encoding = null, string contentType = "application/json", Dictionary<string, string> headers = null, string accept = "")
        {
            // A status of 400 or above returns the error body instead of throwing, so callers must
            // read errors from the content.
            return Post(url, "POST", postData, encoding, contentType, headers, accept, true);
        }

        /// <summary>
        /// POST 文本，HTTP 错误时返回错误响应的内容
        /// </summary>
        public static string NewHttpPostData(string url, string postData, Encoding encoding = null, string contentType = "application/json", Dictionary<string, string> headers = null)
        {
            return Post(url, "POST", postData, encoding, contentType, headers, "", true);
        }

        /// <summary>
        /// PUT 文本，返回响应文本
        /// </summary>
        public static string HttpPutData(string url, string postData, Encoding encoding = null, string contentType = "application/json", Dictionary<string, string> headers = null)
        {
            return Post(url, "PUT", postData, encoding, contentType, headers, "", false);
        }

        /// <summary>
        /// POST 表单（application/x-www-form-urlencoded），返回响应文本
        /// </summary>
        public static string HttpPostFormData(string url, Dictionary<string, string> formData, Dictionary<string, string> headers = null)
        {
            // Keys and values are encoded separately, and a null value becomes empty: {"a":"x
            // y","b":null} gives "a=x+y&b=". A null formData posts an empty body.
            string body = formData == null ? "" : string.Join("&", formData.Select(kv => HttpUtility.UrlEncode(kv.Key) + "=" + HttpUtility.UrlEncode(kv.Value ?? "")));
            return Post(url, "POST", body, Encoding.UTF8, "application/x-www-form-urlencoded", headers, "", false);
        }

        /// <summary>
        /// GET，返回URL解码后的响应文本
        /// </summary>
        public static string HttpGetUrl(string url, Encoding encoding = null, Dictionary<string, string> headers = null)
        {
            encoding = encoding ?? Encoding.UTF8;
            // Decodes the whole body, not just a query: "a+b%20c" comes back as "a b c", so text
            // with a literal '+' or '%' changes. HttpGetUrl_NoUrlDecode returns it untouched.
            return HttpUtility.UrlDecode(HttpGetUrl_NoUrlDecode(url, encoding, headers), encoding);
        }

        /// <summary>
        /// GET，返回原样的响应文本
        /// </summary>
        public static string HttpGetUrl_NoUrlDecode(string url, Encoding encoding = null, Dictionary<string, string> headers = null)
        {
            encoding = encoding ?? Encoding.UTF8;
            return encoding.GetString(Send(CreateRequest(url, "GET", null, headers, null), null, false));
        }

        /// <summary>
        /// GET 文件（如面单PDF），返回字节
        /// </summary>
        public static byte[] HttpGetPdf(string url, Dictionary<string, string> headers = null)
        {
            return Send(CreateRequest(url, "GET", null, headers, null), null, false);
        }

        /// <summary>
        /// SHA256 摘要（UTF8），小写十六进制
        /// </summary>
        public static string GetSHA256HashFromString(string str)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(str ?? ""));
                // A null input hashes as empty. x2 gives two lowercase hex digits per byte, so the
                // result is always 64 characters.
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
