/*
 * Resolves a member customer number from a parcel tracking number by calling two HTTP services in
 * turn. The session-based QueryAsync first asks Kuaidi100's auto-number endpoint which carrier
 * issued the number, then maps that carrier's name or code to a short code. It then posts a signed
 * request to the configured tracking-address API and copies the last five-digit number beginning
 * with 1 from the returned address into a new ExpressModel. Both calls share one static HttpClient
 * with a 30-second timeout, and one logger. Remote failures surface as TrackingApiException, which
 * carries the HTTP status and the response body.
 */
using System;
using System.Linq;
using MIROVIA.Services.LY.Model;
using System.Configuration;

using System.Collections.Generic;

using System.Threading;
using System.Threading.Tasks;

using MIROVIA.Services.LY.Library;
using log4net;

using System.Text;
using System.Text.RegularExpressions;

using System.Net.Http;
using System.Net;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Globalization;

namespace MIROVIA.Services.LY.DAL
{
    public partial class TrackDALHelper
    {
    }

    /// <summary>
    /// Holds the trimmed app key and endpoint URL, fixed for its lifetime; the HTTP client, logger,
    /// regex and carrier map are static and shared across instances.
    /// </summary>
    public sealed class TrackingAddressApiClient
    {
        private const string DefaultApiUrl = "https://tracking-api.example/api/tracking/query";
        private const string Kuaidi100AutoNumberUrl = "https://www.kuaidi100.com/autonumber/auto";
        private const string Kuaidi100AppKey = "YOUR_KUAIDI100_KEY";

        private readonly string _appKey;
        private readonly string _apiUrl;

        /// <summary>
        /// Reads TrackingAddressAppKey from AppSettings, which must be present, and
        /// TrackingAddressApiUrl, which falls back to DefaultApiUrl when missing or blank; both
        /// then go through the validating constructor below.
        /// </summary>
        public TrackingAddressApiClient()
            : this(GetRequiredAppSetting("TrackingAddressAppKey"),
                  GetAppSettingOrDefault("TrackingAddressApiUrl", DefaultApiUrl))
        {
        }

        private static string GetRequiredAppSetting(string key)
        {
            var value = ConfigurationManager.AppSettings[key];
            // A missing key and a whitespace-only value are treated alike, so a configured but
            // blank key fails at construction rather than at the first request.
            if (string.IsNullOrWhiteSpace(value))
                throw new ConfigurationErrorsException($"缺少应用配置项 {key}，请确认运行时 Web.config 已部署该配置。");
            return value;
        }

        private static string GetAppSettingOrDefault(string key, string defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }

        /// <summary>
        /// Blank arguments are rejected and the rest are trimmed, so the signing code and the
        /// X-AppKey header never see surrounding whitespace.
        /// </summary>
        public TrackingAddressApiClient(string appKey, string apiUrl = DefaultApiUrl)
        {
            if (string.IsNullOrWhiteSpace(appKey))
                throw new ArgumentException("appKey 不能为空。", nameof(appKey));
            if (string.IsNullOrWhiteSpace(apiUrl))
                throw new ArgumentException("apiUrl 不能为空。", nameof(apiUrl));

            _appKey = appKey.Trim();
            _apiUrl = apiUrl.Trim();
        }

        public async Task<ExpressModel> QueryAsync(string billCode, UserSession userSession)
        {
            // Only sessions of the "tormelix" company are served; a null session or any other
            // company falls through to the final null, so callers get null rather than an error.
            if (userSession!=null&&userSession.LoginCompany == "tormelix")
            {
                if (string.IsNullOrWhiteSpace(billCode))
                    throw new ArgumentException("快递单号不能为空。", nameof(billCode));
                // Numbers with these two prefixes, in any letter case, return null before any
                // network call is made.
                if (billCode.ToUpper().StartsWith("SF") || billCode.ToUpper().StartsWith("JD"))
                {
                    return null;
                }

                // Throws TrackingApiException if the carrier lookup fails; a carrier that is
                // returned but absent from ExpressCompanyCodeMap makes this method return null
                // instead.
                Kuaidi100CompanyResponse company = await QueryKuaidi100CompanyAsync(billCode).ConfigureAwait(false);
                string expressCompany = ResolveExpressCompanyCode(company);
                if (string.IsNullOrWhiteSpace(expressCompany)) return null;

                // The string overload is chosen because expressCompany is a string; it never
                // returns null, so addressRes can be dereferenced directly.
                var addressRes = await QueryAsync(billCode, expressCompany).ConfigureAwait(false);

                // A reply with Success false becomes an exception, logged before it is thrown,
                // whose status is the HTTP code recorded by the overload and whose body is the
                // re-serialized reply rather than the raw text.
                if (!addressRes.Success)
                {
                    var errOrg = $"请求获取快递地址失败,{addressRes.Message}";

                    var err = new TrackingApiException(errOrg, (HttpStatusCode)addressRes.HttpStatusCode, JsonConvert.SerializeObject(addressRes));

                    logger.Error(errOrg, err);

                    throw err;
                }
                if (addressRes.Data!=null&&!string.IsNullOrWhiteSpace(addressRes.Data.Address))
                {
                    // When the address holds several candidates the last one wins, e.g. "10001
                    // Road, Room 15678" yields 15678; an address with no match falls through to
                    // null.
                    MatchCollection results = CustomerNumberRegex.Matches(addressRes.Data.Address);
                    if (results.Count> 0)
                    {
                        // The new model has Id 0 and zeroed measurements, so only ExpressNO,
                        // CustomerNumber and CustomerId carry data from the lookup; CustomerNumber
                        // keeps the matched text while CustomerId is its converted integer.
                        ExpressModel res = new ExpressModel
                        {
                            ExpressNO = billCode.Trim(),

                            CustomerNumber = results[results.Count-1].Value,
                            CustomerId = StringHelper.ToInt32(results[results.Count-1].Value),
                            Id = 0, // 用于判断是否是新建，如果是来自接口查单号，固定是新建
                            FIMAGECOUNT = 0,
                            ISSHOWVLOUNM = "显示",
                            ExpressType = "小件货",
                            ShelfNO = string.Empty,
                            Status = "",
                            PaidAmount = 0,
                            ImageId = "0",
                            GoodsName = string.Empty,
                            GoodsNatureId = 0,
                            StockId = 0,
                            STOCKNAME = "",      //会员名称
                            Remarks = string.Empty,  //核心备注
                            PackingUserId = 0,
                            StuffUserId = 0, //签单人ID
                            ModifierId = 0, // 修改人ID 
                            Length = 0, //长          
                            Width = 0, //宽
                            Height = 0, //高
                            Volume = 0, //体积
                            Weight = 0M, //毛重
                            QTY = 0,   //件数
                            PCS = 0, //袋数
                            IsForecast = 0, //是否转拿货  

                            PrintCount = 0,
                            ExpressCompany = string.Empty,
                            OrderType = "集运运单",
                            IsOrder = "未下单",
                            CompanyId = 0,
                            CompanyName = "",
                            GroupId = 0,
                            IsGroup = "否",
                            IsDelay = "0",
                            GoodsValue = 0,
                            VolumeCollection = new List<ExpressVModel>(),
                            ProductCollection = new List<ExpressPModel>
                        {
                            new ExpressPModel
                            {
                                ExpressId = 0,
                                ProductName = string.Empty,
                                UnitPrice = 0M,
                                QTY = 0
                            }
                        }
                        }; // 目前只有运单号

                        logger.Info($"快递{billCode}识别结果{addressRes.Data.Address},会员号{res.CustomerNumber}");

                        return res;
                    }
                    
                }
                
            }
            return null;

        }


        private async Task<Kuaidi100CompanyResponse> QueryKuaidi100CompanyAsync(string billCode)
        {
            // The bill number is URL-escaped so characters such as & or spaces cannot break the
            // query string.
            string requestUrl = $"{Kuaidi100AutoNumberUrl}?num={Uri.EscapeDataString(billCode)}&key={Kuaidi100AppKey}";
            string responseJson;

            // The body is read before the status check so that a failure exception can carry the
            // server's text.
            using (HttpResponseMessage response = await HttpClient.GetAsync(requestUrl).ConfigureAwait(false))
            {
                responseJson = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                if (!response.IsSuccessStatusCode)
                    throw new TrackingApiException("快递 100 自动识别快递公司失败。", response.StatusCode, responseJson);
            }

            try
            {
                // The endpoint is expected to return a JSON array of candidates; an object or
                // other malformed body raises JsonException, which is rewrapped below as
                // BadGateway.
                var results = JsonConvert.DeserializeObject<List<Kuaidi100CompanyResponse>>(responseJson);

                if (results == null || results.Count == 0)
                    throw new TrackingApiException("快递 100 未返回快递公司。", HttpStatusCode.BadGateway, responseJson);

                // Only the first candidate is used, even when several carriers are returned.
                return results[0];
            }
            catch (JsonException ex)
            {
                throw new TrackingApiException("快递 100 返回了无法解析的内容。", HttpStatusCode.BadGateway, responseJson, ex);
            }
        }

        /// <summary>
        /// Looks up the display name first and falls back to the company code, both trimmed and
        /// compared case-insensitively through the map's comparer; for example Name "unknown" with
        /// ComCode "yunda" gives "YD". Null is returned when neither value maps.
        /// </summary>
        private static string ResolveExpressCompanyCode(Kuaidi100CompanyResponse company)
        {
            if (company == null)
                return null;

            if (!string.IsNullOrWhiteSpace(company.Name)
                && ExpressCompanyCodeMap.TryGetValue(company.Name.Trim(), out string res))
            {
                return res;
            }

            if (!string.IsNullOrWhiteSpace(company.ComCode)
                && ExpressCompanyCodeMap.TryGetValue(company.ComCode.Trim(), out  res))
            {
                return res;
            }

            return null;
        }


        /// <summary>
        /// Unlike the session overload, this one applies no company filter or prefix check, and a
        /// non-success HTTP status is not itself an error: the body is still parsed and the status
        /// is stored on the result for the caller to judge.
        /// </summary>
        public async Task<TrackingQueryResponse> QueryAsync(
            string billCode,
            string expressCompany = null,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(billCode))
                throw new ArgumentException("快递单号不能为空。", nameof(billCode));

            // Unix seconds in UTC; the same value goes into both the signature and the body, so it
            // is captured once.
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var requestBody = new TrackingQueryRequest
            {
                BillCode = billCode.Trim(),
                ExpressCompany = string.IsNullOrWhiteSpace(expressCompany)
                    ? null
                    : expressCompany.Trim().ToUpperInvariant(),
                Timestamp = timestamp
            };
            // Sign must be set after the other fields because GenerateSign reads BillCode,
            // ExpressCompany and Timestamp from this object.
            requestBody.Sign = GenerateSign(requestBody, _appKey);

            string requestJson = JsonConvert.SerializeObject(
                requestBody,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            using (var request = new HttpRequestMessage(HttpMethod.Post, _apiUrl))
            {
                // The key is sent both as this header and inside the signed string, but never as a
                // body field.
                request.Headers.Add("X-AppKey", _appKey);
                request.Content = new StringContent(requestJson, Encoding.UTF8, "application/json");

                using (HttpResponseMessage httpResponse = await HttpClient
                    .SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken)
                    .ConfigureAwait(false))
                {
                    string responseJson = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                    TrackingQueryResponse result;

                    try
                    {
                        result = JsonConvert.DeserializeObject<TrackingQueryResponse>(responseJson);
                    }
                    catch (JsonException ex)
                    {
                        throw new TrackingApiException("快递地址接口返回了无法解析的内容。", httpResponse.StatusCode, responseJson, ex);
                    }

                    // Json.NET returns null for a body such as "null" or an empty string, which is
                    // reported separately from malformed content.
                    if (result == null)
                    {
                        throw new TrackingApiException("快递地址接口返回内容为空。", httpResponse.StatusCode, responseJson);
                    }

                    result.HttpStatusCode = (int)httpResponse.StatusCode;
                    return result;
                }
            }
        }



        //将按字典序排列的参数拼接成字符串，在末尾拼接 &key=<appKey> 后对整个字符串进行 MD5 并转大写
        internal static string GenerateSign(TrackingQueryRequest request, string appKey)
        {
            // Ordinal ordering fixes the signed string as appKey, billCode, expressCompany,
            // timestamp, then key. With key K, bill B, company ZTO and timestamp T it becomes
            // "appKey=K&billCode=B&expressCompany=ZTO&timestamp=T&key=K".
            var parameters = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                { "appKey", appKey },
                { "billCode", request.BillCode },
                { "timestamp", request.Timestamp.ToString(CultureInfo.InvariantCulture) }
            };

            // Added only when present, so a request without a carrier signs just appKey, billCode
            // and timestamp before the trailing key.
            if (!string.IsNullOrWhiteSpace(request.ExpressCompany))
                parameters.Add("expressCompany", request.ExpressCompany);

            var signature = string.Join("&", parameters.Select(p => p.Key + "=" + p.Value))
                + "&key=" + appKey;

            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(signature));
                // MD5 yields 16 bytes, so the signature is always 32 uppercase hexadecimal
                // characters.
                var builder = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    builder.Append(b.ToString("X2", CultureInfo.InvariantCulture));
                return builder.ToString();
            }
        }



        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("logger");
        // 运单号中可能包含 1 开头的字母数字编码，因此只匹配两侧边界处正好是 5 位的 1 开头数字串。
        private static readonly Regex CustomerNumberRegex = new Regex(
            @"(?<!\d)1\d{4}(?!\d)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// One client serves every instance and both endpoints, so its 30-second timeout applies to
        /// each request, alongside any cancellation token passed to the signed query.
        /// </summary>
        private static readonly HttpClient HttpClient = CreateHttpClient();

        /// <summary>
        /// Keys are compared case-insensitively, so "ZTO", "zto" and "Zto" all map alike; the
        /// values are the uppercase codes sent as expressCompany.
        /// </summary>
        private static readonly IDictionary<string, string> ExpressCompanyCodeMap =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "极兔速递", "JT" },
                { "极兔", "JT" },
                { "jtexpress", "JT" },

                { "中通快递", "ZTO" },
                { "中通", "ZTO" },
                { "zto", "ZTO" },

                { "韵达快递", "YD" },
                { "韵达", "YD" },
                { "yunda", "YD" },

                { "圆通速递", "YT" },
                { "圆通", "YT" },
                { "yuantong", "YT" },
                { "YTO", "YT" },

                { "申通快递", "ST" },
                { "申通", "ST" },
                { "STO", "ST" }
            };
        private static HttpClient CreateHttpClient()
        {
            return new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        }
    }

    /// <summary>
    /// Body of the signed POST; property names are fixed by JsonProperty, and Sign is filled in
    /// after the other three.
    /// </summary>
    internal sealed class TrackingQueryRequest
    {
        [JsonProperty("billCode")]
        public string BillCode { get; set; }

        [JsonProperty("expressCompany")]
        public string ExpressCompany { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("sign")]
        public string Sign { get; set; }
    }

    /// <summary>
    /// One candidate from the auto-number endpoint; either field may be missing, and
    /// ResolveExpressCompanyCode tolerates null or blank values in both.
    /// </summary>
    internal sealed class Kuaidi100CompanyResponse
    {
        [JsonProperty("comCode")]
        public string ComCode { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// Deserialized reply of the tracking-address API, plus the HTTP status that QueryAsync
    /// attaches afterwards.
    /// </summary>
    public sealed class TrackingQueryResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("data")]
        public TrackingQueryData Data { get; set; }

        /// <summary>
        /// Excluded from JSON so the response body cannot set it, and its setter is internal, so
        /// callers outside the assembly only read it.
        /// </summary>
        [JsonIgnore]
        public int HttpStatusCode { get; internal set; }
    }

    public sealed class TrackingQueryData
    {
        [JsonProperty("trackingNumber")]
        public string TrackingNumber { get; set; }

        [JsonProperty("courier")]
        public string Courier { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }
    }

    /// <summary>
    /// Carries the HTTP status and the response body so callers and logs can see what the remote
    /// service returned.
    /// </summary>
    public sealed class TrackingApiException : Exception
    {
        public TrackingApiException(
            string message,
            HttpStatusCode statusCode,
            string responseBody,
            Exception innerException = null)
            : base(message, innerException)
        {
            StatusCode = statusCode;
            ResponseBody = responseBody;
        }

        public HttpStatusCode StatusCode { get; private set; }

        public string ResponseBody { get; private set; }
    }
}
